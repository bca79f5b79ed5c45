/*
 * Shared fixed message texts. Because they are const, each calling assembly copies their text in
 * at build time, so changing one means rebuilding those callers.
 */
namespace Ldcommon
{
    public static class ldconstants
    {
        public const string lcADVULampcns = "Connection to database is not open.";
        public const string lcADVBitsystem = "This is a 32 bit process. Please run this utility as a 64-bit process.";
        public const string lcADVNegprefintamt = "Suggested POA amount cannot be negative.";
        public const string lcADVSugProfmt = "Suggested POA amount cannot be more than absolute value of allotted BL amount.";
        public const string lcADVSugPropcamt = "Suggested POA amount cannot be more than the available (PRAB) amount.";
    }
}
