/*
 * Groups three integer identifiers, Id, ObjectId and ThreadId, in one mutable object with public
 * setters and no validation.
 */
using System.Runtime.CompilerServices;

namespace JalreNor.Model.Threads
{
    public class TranslationParameters
    {
        public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public int ObjectId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public int ThreadId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
