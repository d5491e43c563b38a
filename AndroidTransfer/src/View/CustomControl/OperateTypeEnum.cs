/*
 * Operation kinds: Adding, Non, Topc, Tophone and Camera.
 */
namespace AndroidTransfer.View.CustomControl
{
    public enum OperateTypeEnum
    {
        Adding,
        Non,
        Topc,
        Tophone,
        Camera
    }
}
