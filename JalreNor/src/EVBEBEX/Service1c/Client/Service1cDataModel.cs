/*
 * Holds one flat record of client, contract and invoice values as public read-write properties,
 * mostly strings plus two doubles. The constructor gives every string a non-null starting value,
 * so a new instance can be read before any field is filled.
 */
using System;

namespace EVBEBEX.Service1c.Client
{
    public class Service1cDataModel
    {
        public string inn { set; get; }
        public string client_id { set; get; }
        public string client_name { set; get; }
        public string client_inn { set; get; }
        public string client_type { set; get; }
        public string client_phone { set; get; }
        public string client_email { set; get; }
        public string contract_id { set; get; }
        public string contract_number { set; get; }
        /// <summary>
        /// Dates are kept as plain strings and never parsed here, so their format is whatever the
        /// assigning code supplies.
        /// </summary>
        public string contract_date { set; get; }
        public string contract_name { set; get; }
        /// <summary>
        /// The constructor leaves the two double properties unset, so they start at 0.
        /// </summary>
        public double balance { set; get; }
        public string invoice_name { set; get; }
        public string invoice_date { set; get; }
        public string invoice_number { set; get; }
        public string invoice_deadline { set; get; }
        public double invoice_sum { set; get; }

        /// <summary>
        /// Sets all fifteen string properties to empty. Their public setters can still store null
        /// afterwards.
        /// </summary>
        public Service1cDataModel()
        {
            this.inn = String.Empty;
            this.client_id = String.Empty;
            this.client_name = String.Empty;
            this.client_inn = String.Empty;
            this.client_type = String.Empty;
            this.client_phone = String.Empty;
            this.client_email = String.Empty;
            this.contract_id = String.Empty;
            this.contract_number = String.Empty;
            this.contract_date = String.Empty;
            this.contract_name = String.Empty;
            this.invoice_name = String.Empty;
            this.invoice_date = String.Empty;
            this.invoice_number = String.Empty;
            this.invoice_deadline = String.Empty;
        }
    }
}
