/*
 * Named error codes, each fixed to the integer value shown below.
 */
namespace LeopotamGroup.Network
{
    public enum ErrorCode
    {
        InvalidCredentials = 401,
        InvalidClient = 409,
        NoRoom = 429
    }
}
