/*
 * Int-backed identification methods. Their values are sparse (1, 3, 4, 5, 8–12, 14), so casting
 * any other int gives an unnamed value.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum IdentificationMode : int
    {
        Fingerprint = 1,
        Card = 3,
        FingerAndPassword = 4,
        CardAndFinger = 5,
        Face = 8,
        FaceAndPassword = 9,
        FaceAndCard = 10,
        CardAndPassword = 11,
        FaceAndFingerprint = 12,
        FaceAndPasswordOrCard = 14
    }
}
