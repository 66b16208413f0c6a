/*
 * Int-backed verify modes. Value 0 is the finger-or-face-or-password-or-card mode, and every other
 * value reuses IdentificationMode's number for the same combination.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum VerifyMode : int
    {
        FingerOrFaceOrPasswordOrCard = 0,
        FingerAndPassword = 4,
        CardAndFinger = 5,
        FaceAndPassword = 9,
        FaceAndCard = 10,
        CardAndPassword = 11,
        FaceAndFinger = 12,
        FaceAndCardOrFaceAndPassword = 14
    }

}
