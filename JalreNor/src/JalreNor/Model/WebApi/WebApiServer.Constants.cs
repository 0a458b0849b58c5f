namespace JalreNor.Model.WebApi
{
    public partial class WebApiServer
    {
        /// <summary>
        /// Listening URL: every interface, at the port given as {0}.
        /// </summary>
        private const string _connectionString = "http://+:{0}/";
    }
}
