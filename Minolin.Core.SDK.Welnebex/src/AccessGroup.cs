namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> این کلاس نشان دهنده و یک مجموعه گروه دسترسی متعلق به چند کاربر می باشد
    /// <para></para>
    /// کلاس دسترسی قبضه
    /// </summary>
    public class AccessGroup
    {

        private bool[] prvGroups;

        /// <summary>
        /// ==> این کلاس نشان دهنده و یک مجموعه گروه دسترسی متعلق به چند کاربر می باشد
        /// <para></para>
        /// کلاس دسترسی قبضه
        /// </summary>
        public AccessGroup()
        {
            prvGroups = new bool[9];
        }

        /// <summary>
        /// ==>گیرنده یا سازنده نمایه گروه دسترسی
        /// </summary>
        /// <param name="parameter">نوع گروه دسترسی</param>
        public bool this[int parameter]
        {
            get
            {
                // Indices outside 0 to 8 read as false and writes to them are ignored, so the
                // indexer never throws.
                if (parameter >= 0 && parameter < 9)
                    return prvGroups[parameter];
                else
                    return false;
            }
            set
            {
                if (parameter >= 0 && parameter < 9)
                    prvGroups[parameter] = value;
            }
        }

        /// <summary>
        /// ==> پیشوند افزوچن گروه دسترسی کاربر
        /// </summary>
        /// <param name="accessUser">کاربری که باید قبضه گروه آن فعال شود</param>
        public void Add(AccessUser accessUser)
        {
            if (accessUser.Group != null)
            {
                // UID is always 1 to 9 because Create increments before constructing, so UID - 1
                // lands on slots 0 to 8.
                prvGroups[accessUser.Group.UID - 1] = true;
            }
        }

        /// <summary>
        /// ==>مبدل ضمنی گروه دسترسی به عدد
        /// </summary>
        /// <param name="accessGroup">مجموعه گروه دسترسی</param>
        public static implicit operator long?(AccessGroup accessGroup)
        {
            long? prvIndex = null;
            // Set slots become their 1-based numbers as decimal digits in ascending order: slots
            // 0, 2, 8 give 1, 13, then 139. With no slot set the result is null; all nine give
            // 123456789.
            for (int i = 0; i < accessGroup.prvGroups.Length; i++)
            {
                if (accessGroup.prvGroups[i])
                {
                    if (prvIndex != null)
                    {
                        prvIndex *= 10;
                        prvIndex += i + 1;
                    }
                    else
                    {
                        prvIndex = i + 1;
                    }
                }
            }
            return prvIndex;
        }
    }
}
