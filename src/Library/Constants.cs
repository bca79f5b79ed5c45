/*
 * Holds fixed codes that the program compares and writes, a one-value marker for partner-branch
 * logins, and a lookup that turns a numeric key into message text. Every member is const or static
 * except messagedetails, which needs an ErrorMessage instance although it reads no state.
 */
namespace Poatoobligation
{
    // Codes and fillers of the depository instruction files.
    public static class Constants
    {
        public const string CDSL = "CDSL";
        public const string NSDL = "NSDL";
        public const string BookType_Demand_Draft = " ";
        public const string BookType_demat = "D";
        public const string BookType_Demat_NSDL = "N";
        public const string BookType_Physical = "P";
        public const string BookType_Unused = "U";
        public const string BookType_demat_NSDL = "DN";
        public const string BookType_Rematdemat = "13";
        public const string Prefixformat_old = "Y";
        public const string Prefixformat_new = "N";
        public const string Slipbookending = "000001";
        public const string pocketid_EARLYPAYIN = "EARLYPAYIN";
        public const string pocketid_UNKNOWNSHAREPOCKET1 = "UNKNOWNSP1";
        public const string pocketid_UNKNOWNSHAREPOCKET2 = "UNKNOWNSP2";
        public const string receipt_POAbenefits = "POABENEFIT";
    }

    /// <summary>
    /// Inside namespace Poatoobligation the name Enum resolves to this class rather than
    /// System.Enum, so code here must write System.Enum to reach the framework type.
    /// </summary>
    public static class Enum
    {
        public static class ldEnumbrokertype
        {
            // First character of gcBranchid for a partner-branch login.
            public const string Partnerbranch = "P";
        }
    }

    public class ErrorMessage
    {
        public string messagedetails(int tnKey)
        {
            switch (tnKey)
            {
                case 1: return "Please run this utility as a 64-bit process.";
                case 33: return "Error occurred while processing";
                case 80: return "POA offer for buy market instruction";
                // A key with no case of its own gets generic text; for example, messagedetails(5)
                // returns "Message 5".
                default: return "Message " + tnKey.ToString();
            }
        }
    }
}
