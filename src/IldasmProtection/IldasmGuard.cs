namespace IldasmProtection
{
    internal class IldasmGuard
    {
        private static bool isChecked;

        /// <summary>
        /// The body is empty, so calling it any number of times has no effect.
        /// </summary>
        internal static void Check()
        {
        }
    }
}
