using System;

namespace Minolin.MicroService.Device.Definitions
{
    /// <summary>
    /// Backed by a byte, so at most 256 values. Res1 to Res6 hold places so that later values keep
    /// their numbers.
    /// </summary>
    public enum IdentificationType : Byte
    {
        Unknown,            //  نوع نامشخص (در صورت خطا)
        ID,
        Password,           //  تشخيص از طريق رمز
        Card,               //  تشخيص از طريق کارت
        Finger,             //  تشخيص از طريق اثر انگشت
        Face,               //  تشخيص از طريق چهره (تصوير)
        Iris,               //  تشخيص از طريق عنبيه چشم
        Palm,               //  تشخيص از طريق کف دست
        CardFinger,
        Res1,
        Res2,
        Res3,
        Res4,
        Res5,
        Res6,
    }
}
