/*
 * Int codes for credential slots: 0–9 are the ten fingers, right hand first. 10 is Password, 11
 * Card and 12 All. 20–28 are nine face slots, and 50 is Walkthrough. The gaps between these ranges
 * have no names.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum IdentificationType : int
    {
        RightThumb = 0,
        RightIndex = 1,
        RightMiddle = 2,
        RightRing = 3,
        RightLittle = 4,
        LeftThumb = 5,
        LeftIndex = 6,
        LeftMiddle = 7,
        LeftRing = 8,
        LeftLittle = 9,
        Password = 10,
        Card = 11,
        All = 12,
        FaceOne = 20,
        FaceTwo = 21,
        FaceThree = 22,
        FaceFour = 23,
        FaceFive = 24,
        FaceSix = 25,
        FaceSeven = 26,
        FaceEight = 27,
        FaceNine = 28,
        Walkthrough = 50
    }
}
