/*
 * Declares an attribute holding two settable unsigned 16-bit values, Register and EndRegister.
 */
using System;

namespace Utils
{
    public class AddressAttribute : Attribute
    {
        public ushort Register { get; set; }
        public ushort EndRegister { get; set; }
    }
}
