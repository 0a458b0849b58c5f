namespace EVBEBEX.DBExchange.Importers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using EVBEBEX.DBExchange.Arguments;
    using EVBEBEX.DBExchange.Data;
    using EVBEBEX.DBExchange.Interface;

    public partial class Lavina6
    {
        /// <inheritdoc cref="IDataImporter.ImportSingle(string)"/>
        public ImportResult ImportSingle(string number)
        {
            DateTime start = DateTime.Now;

            try
            {
                // The four reads run one after another, each on its own connection, and all four
                // finish before any result is checked.
                var eo = GetExObject(number);
                var ls = GetExSections(number);
                var lz = GetExZones(number);
                var lu = GetExUsers(number);

                // A missing site, like a failed reader, fails the import.
                if (eo == null || ls == null || lz == null || lu == null)
                {
                    // When the site is merely not found, this is the only event raised; a failed
                    // connection or query has already raised its own.
                    Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs("Get List Error", "")));

                    return new ImportResult()
                    {
                        Time = DateTime.Now - start,
                        Success = false,
                        ErrorText = "Error.Service.NotFound"
                    };
                }

                // Sections, zones and users come back as empty lists, not null, when nothing
                // matches, so a site that has none still imports successfully.
                return new ImportResult()
                {
                    Time = DateTime.Now - start,
                    Success = true,
                    Data = new DataExCollection()
                    {
                        ListObject = new List<ExObject>() { eo },
                        ListSection = ls,
                        ListZone = lz,
                        ListKey = new List<ExKey>(),
                        ListUser = lu
                    }
                };
            }
            catch (Exception ex)
            {
                Task.Factory.StartNew(() => OnErrorImport?.Invoke(this, new ErrorArgs(ex.Message, ex.StackTrace)));

                return new ImportResult()
                {
                    Time = DateTime.Now - start,
                    Success = false,
                    ErrorText = "Error.Service.NotFound"
                };
            }
        }
    }
}
