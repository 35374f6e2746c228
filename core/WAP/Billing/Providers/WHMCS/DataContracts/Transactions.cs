/*
 * Shapes for the payment transactions listed on an invoice. Every field, including amountin, fees,
 * amountout and rate, is a string, and the list sits under a lowercase "transaction" property, so
 * numeric work needs parsing first.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using System.Collections.Generic;

    public class Transaction
    {
        public string id { get; set; }

        public string userid { get; set; }

        public string currency { get; set; }

        public string gateway { get; set; }

        public string date { get; set; }

        public string description { get; set; }

        public string amountin { get; set; }

        public string fees { get; set; }

        public string amountout { get; set; }

        public string rate { get; set; }

        public string transid { get; set; }

        public string invoiceid { get; set; }

        public string refundid { get; set; }
    }

    public class Transactions
    {
        public List<Transaction> transaction { get; set; }
    }
}
