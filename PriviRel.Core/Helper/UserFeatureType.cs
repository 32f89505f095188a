/*
 * Feature owner kinds numbered from 1, so default(UserFeatureType) matches no member.
 */
namespace PriviRel.Core.Helper
{
    public enum UserFeatureType
    {
        User = 1,
        Device = 2,
        USBDog = 3 //黑钥匙
    }
}
