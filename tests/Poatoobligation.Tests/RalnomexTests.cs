/*
 * Tests the offer-for-sell listing and its update routine. The constructor seeds one live customer
 * with a 10-share trade on Isin and two name rows for the same BO id.
 * Offerforsellmarketinstruction lists instructions for a date, ISIN, session and exchange,
 * applying the session's branch, sub-branch and dealer filters. It returns null with "No Record
 * Found" when nothing passes them. setOfferforsellupdate reads an offer file and stores matching
 * instructions in torrelia_poa_sent_details, returning false with a message on bad input.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Offerforsell.cs
    public class RalnomexTests
    {
        private const string Isin = "INE000A01010";

        public RalnomexTests()
        {
            // bo_account_details holds two rows for the same account, numbered 1 and 2. The
            // listing is expected to show "NEW NAME", so the higher-numbered row is the one used.
            Db.Exec("DELETE FROM customer_account", "DELETE FROM beneficiary_det", "DELETE FROM broker_transaction", "DELETE FROM bo_account_details",
                "DELETE FROM torrelia_poa_sent_details", "DELETE FROM td_rmks_tmp", "DELETE FROM ft_t_ob", "DELETE FROM obpending_trans_check",
                "INSERT INTO customer_account (firm_number, family_code, customer_code, account_no, record_status, dealer_code) VALUES (1, 'F1', 'C1', 'A1', '0', 'D1')",
                "INSERT INTO beneficiary_det VALUES ('A1', 'ELC', '1203320000000001', '0', TO_DATE('01-01-2024','dd-mm-yyyy'))",
                "INSERT INTO broker_transaction (order_no, trade_no, order_dtls_seqno, net_qty, trade_rate, obligation_yn, isin_code, exchange_code, cp_code, beneficiary_client_code, beneficiary_acc_no) "
                    + "VALUES ('O1', 'T1', 1, 10, 99.5, '1', '" + Isin + "', 'NSE', 'F1', 'C1', '1203320000000001')",
                "INSERT INTO bo_account_details VALUES (1, 1, '1203320000000001', 'OLD NAME')",
                "INSERT INTO bo_account_details VALUES (2, 1, '1203320000000001', 'NEW NAME')");
        }

        private static DataTable Listing(Ldcommon.ldclasslibrary loLdcommon, string tcIsin = Isin) =>
            new poainstructions().Offerforsellmarketinstruction(new DateTime(2024, 12, 10), tcIsin, loLdcommon, "NSE");

        [Fact]
        public void Offerforsell_lists_the_instructions_of_the_live_beneficiaries()
        {
            var loLdcommon = Db.Session();
            DataTable loRows = Listing(loLdcommon);

            // On success the row count is reported through gcErrormessage as "Total 1".
            Assert.Equal("Total 1", loLdcommon.gcErrormessage);
            Assert.Equal("O", loRows.Rows[0]["OFFER_OR_OBLIGATION"]);
            Assert.Equal(10m, loRows.Rows[0]["ORDER_QTY"]);
            Assert.Equal("1203320000000001", loRows.Rows[0]["BO_ID"]);
            Assert.Equal("NEW NAME", loRows.Rows[0]["BENEFICIARY_NAME"]);
        }

        [Fact]
        public void Offerforsell_keeps_a_branch_user_to_the_branch_rights()
        {
            var loLdcommon = Db.Session();
            // With only a branch id and code, code "1" passes and code "2" filters the single
            // trade out.
            loLdcommon.gcBranchid = "41";
            loLdcommon.gcBranchcode = "1";
            Assert.Single(Listing(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "41";
            loLdcommon.gcBranchcode = "2";
            Assert.Null(Listing(loLdcommon));

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "41";
            loLdcommon.gnSubho = 1;
            // With gnSubho and gnDealerfilter set, the customer's dealer D1 must appear in
            // gaSubbranchcode. Trailing empty entries, present here and absent in the next case,
            // make no difference.
            loLdcommon.gaSubbranchho = new[] { "1", "3", "" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D9", "D1", "" };
            Assert.Single(Listing(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "41";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "1", "3" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D9", "D1" };
            Assert.Single(Listing(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "41";
            loLdcommon.gnSubho = 1;
            // Here D1 is missing from the dealer list, so the only trade is filtered out and the
            // call returns null.
            loLdcommon.gaSubbranchho = new[] { "1", "" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D9", "" };
            Assert.Null(Listing(loLdcommon));
            Assert.Equal("No Record Found", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Offerforsell_refuses_an_unknown_isin_and_a_closed_connection()
        {
            var loLdcommon = Db.Session();
            Assert.Null(Listing(loLdcommon, "INE999Z01019"));
            Assert.Equal("No Record Found", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            Assert.Null(Listing(loLdcommon));
            Assert.Equal("Connection with server is not established", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Builds a one-row offer file for the seeded BO id and order O1/1. Only the quantity
        /// varies, so the negative-quantity check can be reached.
        /// </summary>
        private static string Offerfile(double tnQty) =>
            Db.Xmlfile("order_qty:Double,bo_id,order_no,order_seq_no:Double,trade_date,remarks", new object[] { tnQty, "1203320000000001", "O1", 1, "10-12-2024", "r" });

        [Fact]
        public void Offerforsellupdate_stores_the_matching_instructions()
        {
            // The pending remark row and the ft_t_ob row for O1/1 provide the match that the
            // update must find before it stores anything.
            Db.Exec("INSERT INTO td_rmks_tmp (bo_id, order_no, order_seq_no, offer_or_obligation, order_qty, exec_qty, isin_code, exchange_code) "
                    + "VALUES ('1203320000000001', 'O1', 1, 'S', 10, 10, '" + Isin + "', 'NSE')",
                "INSERT INTO ft_t_ob VALUES ('O1', 1, 'O')");
            var loLdcommon = Db.Session();

            Assert.True(new poainstructions().setOfferforsellupdate(Offerfile(10), loLdcommon, new DateTime(2024, 12, 10), Isin));

            DataTable loRows = Db.Query("SELECT * FROM torrelia_poa_sent_details");
            Assert.Single(loRows.Rows);
            Assert.StartsWith("1203320000000001", (string)loRows.Rows[0]["prof_seq_no"]);
            // firm_number is stored as "001" although the customer was seeded with firm number 1.
            Assert.Equal("001", loRows.Rows[0]["firm_number"]);
            Assert.Equal(new DateTime(2024, 12, 10), loRows.Rows[0]["instruction_date"]);
            Assert.Equal("O", loRows.Rows[0]["offer_or_obligation"]);

            // A pending-transaction row for the same order with status 'N' makes the update still
            // return true but store nothing.
            Db.Exec("DELETE FROM torrelia_poa_sent_details", "INSERT INTO obpending_trans_check VALUES ('O1', 1, '001', 'B1', 'N', '1203320000000001')");
            Assert.True(new poainstructions().setOfferforsellupdate(Offerfile(10), Db.Session(), new DateTime(2024, 12, 10), Isin));
            Assert.Empty(Db.Query("SELECT * FROM torrelia_poa_sent_details").Rows);
        }

        [Fact]
        public void Offerforsellupdate_refuses_a_negative_quantity_and_a_missing_file()
        {
            var loLdcommon = Db.Session();
            Assert.False(new poainstructions().setOfferforsellupdate(Offerfile(-1), loLdcommon, DateTime.Today, Isin));
            Assert.Equal("Quantity is incorrect. Please check DPID with Negative Qty.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.False(new poainstructions().setOfferforsellupdate("/tmp/no-such-offer.xml", loLdcommon, DateTime.Today, Isin));
            // The missing-file message puts a newline between the label and the path and ends with
            // a period.
            Assert.Equal("File not found :\n/tmp/no-such-offer.xml.", loLdcommon.gcErrormessage);
        }
    }
}
