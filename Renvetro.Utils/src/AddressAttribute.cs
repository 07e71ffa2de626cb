/*
 * Attribute for properties that records a start and an end register number.
 */
using System;

namespace Renvetro.Utils;
[AttributeUsage(AttributeTargets.Property)]    
public class AddressAttribute: Attribute
{
    public ushort Register { get; set; }
    public ushort EndRegister { get; set; }
}
