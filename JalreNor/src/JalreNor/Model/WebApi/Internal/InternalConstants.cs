namespace JalreNor.Model.WebApi.Internal
{
    internal static class InternalConstants
    {
        /// <summary>
        /// Name of the request header that carries the API key.
        /// </summary>
        public const string HeaderKey = "X-Api-Key";
    }
}
