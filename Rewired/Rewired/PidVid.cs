/*
 * Pairs a USB product id and vendor id; ToProductGuid passes them to
 * MiscTools.CreateHIDProductGuid vendor first, the reverse of the field order.
 */
namespace Rewired
{
    /// <summary>A USB product and vendor id pair.</summary>
    public struct PidVid
    {
        public ushort productId;
        public ushort vendorId;

        public PidVid(ushort productId, ushort vendorId)
        {
            this.productId = productId;
            this.vendorId = vendorId;
        }

        public System.Guid ToProductGuid()
        {
            return Utils.MiscTools.CreateHIDProductGuid(vendorId, productId);
        }
    }
}
