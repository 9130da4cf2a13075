/*
 * Enum extensions test list membership and bit overlap, and split a value into the declared
 * members whose bits make it up. EnumFlagsAttribute is a property attribute that holds an optional
 * enum name. Both flag splitters share one private greedy matcher over ToBits values, and the
 * individual one first keeps only members equal to a single power of two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public static class EnumExtensions {
    public static bool In( this Enum value, params Enum[] values ) {
        for( int i = 0; i < values.Length; ++i ) {
            if( object.Equals( values[i], value ) ) {
                return true;
            }
        }
        return false;
    }
    
	/// <summary>
	/// True when any bit overlaps, not only when every bit of test is set: 0b0110 against 0b0011 is
	/// true. Values beyond the int range make Convert.ToInt32 throw.
	/// </summary>
	public static bool HasFlag(this Enum val, Enum test)
	{
	    return ((Convert.ToInt32(val) & Convert.ToInt32(test)) != 0);
	}

	public static IEnumerable<Enum> GetFlags(this Enum value)
	{
	    return GetFlags(value, Enum.GetValues(value.GetType()).Cast<Enum>().ToArray());
	}

	public static IEnumerable<Enum> GetIndividualFlags(this Enum value)
	{
	    return GetFlags(value, GetFlagValues(value.GetType()).ToArray());
	}

	/// <summary>
	/// Greedy from the last, largest candidate down. With A=1, B=2 and AB=3, the value 3 gives AB
	/// when all members are candidates, but A then B from the single-bit list. Leftover bits that
	/// no candidate covers give an empty result.
	/// </summary>
	private static IEnumerable<Enum> GetFlags(Enum value, Enum[] values)
	{
	    var bits = ToBits(value);
	    var results = new List<Enum>();
	    for (var i = values.Length - 1; i >= 0; i--)
	    {
	        var mask = ToBits(values[i]);
	        if (i == 0 && mask == 0L)
	            break;
	        if ((bits & mask) == mask)
	        {
	            results.Add(values[i]);
	            bits -= mask;
	        }
	    }

	    if (bits != 0L)
	        return Enumerable.Empty<Enum>();

	    if (ToBits(value) != 0L)
	        return results.Reverse<Enum>();

	    if (bits == ToBits(value) && values.Length > 0 && ToBits(values[0]) == 0L)
	        return values.Take(1);

	    return Enumerable.Empty<Enum>();
	}

	/// <summary>
	/// The value's bits in the width of its enum; a negative signed value keeps its two's complement
	/// bits instead of failing the unsigned conversion.
	/// </summary>
	private static ulong ToBits(Enum value)
	{
	    if (Type.GetTypeCode(value.GetType()) == TypeCode.UInt64)
	        return Convert.ToUInt64(value);
	    var width = System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(value.GetType())) * 8;
	    return unchecked((ulong)Convert.ToInt64(value)) & (ulong.MaxValue >> (64 - width));
	}

	/// <summary>
	/// GetValues returns members in ascending order, so the power-of-two probe only climbs: 4 is
	/// yielded, but 6 is not, because the probe jumps from 4 to 8.
	/// </summary>
	private static IEnumerable<Enum> GetFlagValues(Type enumType)
	{
	    ulong flag = 0x1;
	    foreach (var value in Enum.GetValues(enumType).Cast<Enum>())
	    {
	        var bits = ToBits(value);
	        if (bits == 0L)
                continue;
 
	        while (flag != 0 && flag < bits)
	        {
	            flag <<= 1;
	        }
 
	        if (flag == bits)
	        {
	            yield return value;
	        }
	    }
	}
}

public class EnumFlagsAttribute : PropertyAttribute {
	public string enumName;

	public EnumFlagsAttribute() { }

	public EnumFlagsAttribute(string name) {
		enumName = name;
	}
}
