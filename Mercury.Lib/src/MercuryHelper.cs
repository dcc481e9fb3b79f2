/*
 * Stateless static helpers for device data, with no call order required. One checks a tool ID,
 * with or without a sub-tool ID, against a fixed list of accepted codes, and another maps a gauge
 * ID byte to a display name. A third packs up to eight characters into a 64-bit number. DeepClone
 * makes a reflection-based copy: it rejects null, then hands the object to the recursive
 * CloneObject, which walks arrays and instance fields.
 */
namespace Mercury.Lib
{
    using System;
    using System.Reflection;

    public class MercuryHelper
    {
        /// <summary>
        /// Builds a hex key and matches it against the case labels, and the key's form depends on
        /// subToolIDExists. So the same tool byte can pass alone and fail with a sub-ID, or the
        /// other way round. For example, toolID 0x12 with sub-ID 0x05 gives "0x1205", which is
        /// listed, while 0x12 alone gives "0x12", which is not, so that call returns false.
        /// </summary>
        public static bool IsToolSupported(byte toolID, bool subToolIDExists, byte subToolID)
        {
            // X2 pads each byte to two uppercase digits, so tool 0x0C with sub-ID 0x01 gives
            // "0x0C01", which matches the uppercase labels.
            string tool = subToolIDExists ? String.Format("0x{0:X2}{1:X2}", toolID, subToolID) : String.Format("0x{0:X2}", toolID);
            switch (tool)
            {
                case "0x03":
                case "0x0300":
                case "0x0301":
                case "0x0302":
                case "0x0303":
                case "0x0304":
                case "0x0305":
                case "0x04":
                case "0x0401":
                case "0x0402":
                case "0x05":
                case "0x0501":
                case "0x0502":
                case "0x06":
                case "0x0601":
                case "0x0602":
                case "0x0603":
                case "0x07":
                case "0x0700":
                case "0x0701":
                case "0x0702":
                case "0x0703":
                case "0x08":
                case "0x09":
                case "0x0A":
                case "0x0C00":
                case "0x0C01":
                case "0x0C02":
                case "0x0C03":
                case "0x0D":
                case "0x0D01":
                case "0x10":
                case "0x11":
                case "0x1200":
                case "0x1201":
                case "0x1202":
                case "0x1203":
                case "0x1204":
                case "0x1205":
                case "0x1206":
                case "0x1207":
                case "0x1208":
                case "0x1209":
                case "0x120A":
                case "0x120B":
                case "0x120C":
                case "0x120D":
                case "0x120E":
                case "0x120F":
                case "0x1210":
                case "0x1400":
                case "0x1500":
                case "0x1501":
                case "0x1502":
                case "0x1600":
                case "0x1C00":
                case "0x1C01":
                case "0x40":
                case "0x4000":
                case "0x4001":
                case "0x4002":
                case "0x4003":
                case "0x4004":
                case "0x41":
                case "0x42":
                case "0x4200":
                case "0x4300":
                case "0x4301":
                case "0x4302":
                case "0x4303":
                case "0x4304":
                case "0x43FD":
                case "0x43FE":
                case "0x80":
                case "0x81":
                case "0x8100":
                case "0x8101":
                case "0x8200":
                case "0x8201":
                case "0x8202":
                case "0x8203":
                case "0x8300":
                case "0x8301":
                case "0xC0":
                case "0xC1":
                case "0xC101":
                case "0xC202":
                case "0xC203":
                case "0xC204":
                case "0xC3":
                case "0xC4":
                case "0xC500":
                case "0xC700":
                case "0xD001":
                case "0xD002":
                case "0xD003":
                case "0xD004":
                case "0xD005":
                case "0xD006":
                case "0xE100":
                    // Any key not listed falls to default, including a sub-ID key whose tool byte
                    // is listed only on its own, such as tool 0x08 with any sub-ID.
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a gauge ID byte to a display name: unlisted bytes keep "Unknown Gauge" and 0xFF
        /// gives an empty string. Some IDs share a name, so 0x03 and 0x12 both give "Piezo Pressure
        /// Recorder". This list is separate from IsToolSupported, so 0x18 and 0x1A get names here
        /// but are not accepted there, while 0x0D is accepted there but reads as "Unknown Gauge"
        /// here.
        /// </summary>
        public static string SurfaceGaugeType(byte gaugeID)
        {
            string result = "Unknown Gauge";

            switch (gaugeID)
            {
                case (byte)0x03:
                    result = "Piezo Pressure Recorder";
                    break;
                case (byte)0x12:
                    result = "Piezo Pressure Recorder";
                    break;
                case (byte)0x0A:
                    result = "Fast Sampling Memory Piezo Tool";
                    break;
                case (byte)0x07:
                    result = "Wellhead Recorder";
                    break;
                case (byte)0x40:
                    result = "Quartz Pressure Recorder";
                    break;
                case (byte)0x42:
                    result = "Quartz Pressure Recorder w Pressure Trigger";
                    break;
                case (byte)0x43:
                    result = "Quartz Pressure Recorder [2-16]M Samples";
                    break;
                case (byte)0x80:
                    result = "Quick Shut-In - 356:1 Gear Ratio";
                    break;
                case (byte)0x81:
                    result = "Needle Valve Tool";
                    break;
                case (byte)0x82:
                    result = "Quick Shut-In - 780:1 Gear Ratio";
                    break;
                case (byte)0x04:
                    result = "Piezo Pressure / RTD Recorder";
                    break;
                case (byte)0x05:
                    result = "Piezo Pressure / RTD / CCL Recorder";
                    break;
                case (byte)0x41:
                    result = "High Temperature Quartz Pressure Recorder";
                    break;
                case (byte)0xC0:
                    result = "Basic SRO Surface";
                    break;
                case (byte)0xC1:
                    result = "SRO System";
                    break;
                case (byte)0xC3:
                    result = "ModBus Logger (Aggregator)";
                    break;
                case (byte)0x0C:
                    result = "Multi-Channel Logger";
                    break;
                case (byte)0x06:
                    result = "Accelerometer";
                    break;
                case (byte)0x10:
                    result = "Piezo Pressure Recorder w Pressure Trigger";
                    break;
                case (byte)0x0B:
                    result = "Multi-Channel Wellhead Recorder Main Unit";
                    break;
                case (byte)0x08:
                    result = "Piezo Pressure";
                    break;
                case (byte)0x18:
                    result = "Wireless Piezo Pressure";
                    break;
                case (byte)0x1A:
                    result = "Wireless RTD Temperature";
                    break;
                case (byte)0x09:
                    result = "RTD Temperature";
                    break;
                case (byte)0xFF:
                    result = "";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Does not parse hex digits: it packs the character codes of the first eight characters
        /// big-endian, with the first character in the top byte. For "AB" that is 0x41 shifted 56
        /// bits and 0x42 shifted 48 bits, giving 0x4142000000000000. Characters past the eighth are
        /// ignored, an empty string gives 0, and the byte cast keeps only the low 8 bits of each
        /// char code.
        /// </summary>
        public static ulong GetUInt64FromHexString(string s)
        {
            ulong result = 0;
            for (int i = 0; i < s.Length && i < 8; ++i)
            {
                ulong a = (byte)s[i];
                // (8 - i - 1) * 8 gives shifts of 56, 48 and so on down to 0; the i < 8 bound
                // keeps the shift from going negative.
                result |= a << (8 - i - 1) * 8;
            }

            return result;
        }

        /// <summary>
        /// The public entry point for copying rejects null here, even though CloneObject itself
        /// would return null. The cast back to T holds because CloneObject either creates an object
        /// of the same runtime type or returns obj itself for primitives, enums and strings.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("Object is null");
            }

            return (T)CloneObject(obj);
        }

        /// <summary>
        /// Recurses through arrays and instance fields without tracking objects it has already
        /// visited, so two references to one source object become two separate copies.
        /// </summary>
        private static object CloneObject(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            Type type = obj.GetType();
            // Primitives, enums and strings are returned as the same value; strings are immutable,
            // so sharing one does not tie the copy to the source.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return obj;
            }

            if (type.IsArray)
            {
                // The element type comes from removing "[]" from the assembly-qualified name, so
                // System.Int32[] becomes System.Int32; each element is then cloned and stored by
                // index.
                Type elementType = Type.GetType(type.AssemblyQualifiedName.Replace("[]", String.Empty));
                var array = obj as Array;
                Array copied = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copied.SetValue(CloneObject(array.GetValue(i)), i);
                }

                return copied;
            }

            if (type.IsClass || type.IsValueType)
            {
                // For a class, Activator.CreateInstance needs a parameterless constructor, and
                // that constructor runs. A value type is created as a boxed default, so SetValue
                // below writes into that box.
                object copy = Activator.CreateInstance(obj.GetType());
                // Copies instance fields of every visibility, including the backing fields of the
                // type's auto-properties; static fields stay shared.
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (FieldInfo field in fields)
                {
                    object fieldValue = field.GetValue(obj);
                    // A null source field is skipped rather than written, so the copy keeps
                    // whatever value its constructor gave that field.
                    if (fieldValue == null)
                    {
                        continue;
                    }

                    field.SetValue(copy, CloneObject(fieldValue));
                }

                return copy;
            }

            throw new ArgumentException("The object is unknown type");
        }
    }
}
