/*
 * Holds the version strings 1.0.0 and 2.0.0 as compile-time constants.
 */
namespace VLabResource
{
    public static class LabModelVersionConst
    {
        public const string VERSION_1_0_0 = "1.0.0";
		public const string VERSION_2_0_0 = "2.0.0";

    }
}
