namespace Minolin.MicroService.Device.Definitions
{
    /// <summary>
    /// Members take implicit values starting at 0. Inserting or reordering a member changes the
    /// number of every later member.
    /// </summary>
    public enum IdentificationMode
    {
        Unknown,                         /// <summary>  نوع تشخيص نامشخص   </summary>
        Password,                        /// <summary>  تشخيص از طريق رمز    </summary>
        Card,                            /// <summary>  تشخيص از طريق کارت   </summary>
        Finger,                          /// <summary>  تشخيص از طريق اثر انگشت    </summary>
        Face,                            /// <summary>  تشخيص از طريق چهره (تصوير)  </summary>
        Iris,                            /// <summary>  تشخيص از طريق عنبيه   </summary>
        Palm,                            /// <summary>  تشخيص از طريق کف دست    </summary>
        IdAndPassword,                   /// <summary>  تشخيص از طريق کد شخص و رمز عبور   </summary>
        IdAndCard,                       /// <summary>  تشخيص از طريق کد شخص و کارت   </summary>
        IdAndFinger,                     /// <summary>  تشخيص از طريق کد شخص و اثر انگشت   </summary>
        IdAndFace,                       /// <summary>  تشخيص از طريق کد شخص و چهره   </summary>
        CardFinger,                      /// <summary>  تشخيص از طريق اثر انگشت و کارت   </summary>
        CardAndPassword,                 /// <summary>  تشخيص از طريق رمز و کارت   </summary>
        FingerprintAndFace,              /// <summary>  تشخيص از طريق اثر انگشت و چهره   </summary>
        FingerprintAndCard,              /// <summary>  تشخيص از طريق اثر انگشت و کارت   </summary>
        FingerprintAndPassword,          /// <summary>  تشخيص از طريق اثر انگشت و رمز   </summary>
        FaceAndPassword,                 /// <summary>  تشخيص از طريق اثر چهره و رمز   </summary>
        CardAndFace,                     /// <summary>  تشخيص از طريق چهره و کارت   </summary>
        FaceAndCardOrPassword            /// <summary>  تشخيص از طريق چهره و کارت يا رمز   </summary>
    }
}
