/*
 * Reverses the byte order of 16- and 32-bit values passed by ref, changing them in place; FiRead
 * uses them to turn the file's big-endian fields into the right values after little-endian reads.
 */
using System;
using System.Text;

namespace PET_Viewer
{
    public class CMath
    {
        public CMath() {}

        public static void endian_swap(ref UInt16 x)
        {
            // Both shifts promote to int, so x << 8 moves the low byte to bits 8-15 and the cast
            // drops anything higher, e.g. 0x1234 becomes 0x3412.
            x = (UInt16)((x >> 8) | (x << 8));
         }

        public static void endian_swap(ref UInt32 x)
        {
            // Moves each byte to its mirrored position, e.g. 0x11223344 becomes 0x44332211.
            x = (x >> 24) |
                ((x << 8) & 0x00FF0000) |
                ((x >> 8) & 0x0000FF00) |
                (x << 24);
         }

        /// <summary>
        /// Reinterprets the float's bits as a UInt32, swaps them and reinterprets back, so no
        /// numeric conversion can change the value.
        /// </summary>
        public static void endian_swap(ref float x)
        {
            byte[] bytes = BitConverter.GetBytes(x);
            UInt32 y = BitConverter.ToUInt32(bytes, 0);
            endian_swap(ref y);
            bytes = BitConverter.GetBytes(y);
            x = BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Same route through UInt32, so the sign bit is moved like any other bit.
        /// </summary>
        public static void endian_swap(ref Int32 x)
        {
            byte[] bytes = BitConverter.GetBytes(x);
            UInt32 y = BitConverter.ToUInt32(bytes, 0);
            endian_swap(ref y);
            bytes = BitConverter.GetBytes(y);
            x = BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Routes through UInt16 so the swap works on the raw bits, e.g. 0x00FF becomes 0xFF00,
        /// which reads back as -256.
        /// </summary>
        public static void endian_swap(ref Int16 x)
        {
            byte[] bytes = BitConverter.GetBytes(x);
            UInt16 y = BitConverter.ToUInt16(bytes, 0);
            endian_swap(ref y);
            bytes = BitConverter.GetBytes(y);
            x = BitConverter.ToInt16(bytes, 0);
        }

    }
}
