namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> آدرس و گروه دسترسی 1 تا 9
    /// <para></para>
    /// کلاس شناسه قبضه
    /// </summary>
    public class AccessGroupID
    {
        /// <summary>
        /// Process-wide counter: Create hands out 1 to 9 once each, then returns null.
        /// </summary>
        internal static byte MAXUID;
        private byte prvUID;

        private AccessGroupID()
        {
            prvUID = MAXUID;
        }

        /// <summary>
        /// ==> گیرنده شناسه گروه دسترسی
        /// </summary>
        public byte UID
        {
            get { return prvUID; }
        }

        /// <summary>
        /// ==> سازنده گروه دسترسی 1 تا 9
        /// </summary>
        public static AccessGroupID Create()
        {
            if (MAXUID < 9)
            {
                // Incremented first because the constructor copies MAXUID, so the first UID is 1.
                MAXUID += 1;
                return new AccessGroupID();
            }
            else
                return null;
        }
    }
}
