using EVBEBEX.Template;

namespace EVBEBEX.TemplateSerializer
{
    /// <summary>
    /// Serializes and Deserializes <see cref="TemplateContainer"/>
    /// </summary>
    public interface ITemplateSerializer
    {
        /// <summary>
        /// Deserializes file to container
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>Container with template</returns>
        TemplateContainer DeserializeFile(string path);

        /// <summary>
        /// Deserializes string to container
        /// </summary>
        /// <param name="value">String in defined format</param>
        /// <returns>Container with template</returns>
        TemplateContainer Deserialize(string value);

        /// <summary>
        /// Serializes container to file
        /// </summary>
        /// <param name="container">Container with template</param>
        /// <param name="path">File path</param>
        void SerializeFile(TemplateContainer container, string path);

        /// <summary>
        /// Serializes container to string
        /// </summary>
        /// <param name="container">Container with template</param>
        /// <returns>String in defined format</returns>
        string Serialize(TemplateContainer container);
    }
}
