namespace EVBEBEX.Template.Enums
{
    /// <summary>
    /// Kind of change reported through the ChangeTemplateArgs storage events.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// Добавлена
        /// </summary>
        Add, 

        /// <summary>
        /// Изменена
        /// </summary>
        Edit, 

        /// <summary>
        /// Удалена
        /// </summary>
        Delete
    }
}
