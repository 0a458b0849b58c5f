/*
 * Declares an empty model class that holds no state and has only a parameterless constructor.
 */
namespace JalreNor.Model
{
    public class VoipLogContext 
    {
        public VoipLogContext() { }
    }
}
