using System;
using System.Security.Cryptography;
using System.Text;

namespace Rewired.Utils
{
    public static class MiscTools
    {
        /// <summary>A name-based Guid: the first 16 bytes of the SHA1 of the string, marked as version 5.</summary>
        public static Guid CreateGuidHashSHA1(string text)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            byte[] bytes = new byte[16];
            Array.Copy(hash, bytes, 16);
            bytes[7] = (byte)((bytes[7] & 0x0F) | 0x50);
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
            return new Guid(bytes);
        }

        /// <summary>The product Guid of a HID device, as the vendor and product ids laid out like a DirectInput product Guid.</summary>
        public static Guid CreateHIDProductGuid(int vendorId, int productId)
        {
            return new Guid((productId << 16) | (vendorId & 0xFFFF), 0, 0, 0, 0, (byte)'P', (byte)'I', (byte)'D', (byte)'V', (byte)'I', (byte)'D');
        }
    }
}
