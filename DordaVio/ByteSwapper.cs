/*
 * Reverses byte order for byte arrays, single integer and floating-point values, and the public
 * fields of structs. SwapBytes<T> walks a struct's public instance fields by reflection and sends
 * each integer, float or enum field to the matching SwapEndian overload. It recurses into nested
 * struct fields through the generic method that the static constructor caches. The float and
 * double overloads reuse the integer swaps on the raw bits.
 */
using System;
using System.Reflection;

namespace DordaVio {
    public static class ByteSwapper {
        /// <summary>
        /// Swaps the bytes in a byte array in place.
        /// </summary>
        /// <param name="byteArray"></param>
        public static void SwapBytes(byte[] byteArray) {
            // Reverses the whole array, so it swaps one value only when the array holds exactly
            // that value's bytes: {0x12, 0x34, 0x56, 0x78} becomes {0x78, 0x56, 0x34, 0x12}.
            Array.Reverse(byteArray);
        }

        /// <summary>
        /// Swaps all of the bytes in the public fields of a struct. The struct needs
        /// to be converted back into a byte array after the swap if you need a byte 
        /// array.
        /// </summary>
        /// <typeparam name="T">The type of struct to be converted.</typeparam>
        /// <param name="original">The struct to be converted.</param>
        public static T SwapBytes<T>(ref T original) where T : struct {
            Type structType = typeof(T);
            // Boxes a copy of the struct. SetValue below changes this box, so the caller's
            // variable stays as it was and the swapped struct comes only from the return value.
            object returnObj = original;
            FieldInfo[] fields = structType.GetFields(BindingFlags.Public | BindingFlags.Instance);

            // Each field is read from the untouched original and written into the box. A field
            // that matches no branch, such as byte, bool, char or any reference type, keeps its
            // copied value.
            foreach (FieldInfo info in fields) {
                // An enum field is swapped by its underlying type, so an enum backed by int takes
                // the int branch.
                Type fieldType = info.FieldType.IsEnum ? Enum.GetUnderlyingType(info.FieldType) : info.FieldType;

                if (fieldType == typeof(ushort)) {
                    ushort temp = (ushort)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(short)) {
                    short temp = (short)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(uint)) {
                    uint temp = (uint)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(int)) {
                    int temp = (int)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(ulong)) {
                    ulong temp = (ulong)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(long)) {
                    long temp = (long)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(float)) {
                    float temp = (float)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (fieldType == typeof(double)) {
                    double temp = (double)info.GetValue(original);
                    SwapEndian(ref temp);
                    info.SetValue(returnObj, temp);
                } else if (!info.FieldType.IsEnum && info.FieldType.IsValueType && !info.FieldType.IsPrimitive) {
                    // only swap value types (structs), must check for this case last.
                    Type[] methodGeneric = new Type[] { info.FieldType };
                    // Closes the cached open method over the field's struct type, so nested
                    // structs follow the same rules. Invoke takes and returns the nested value
                    // boxed.
                    MethodInfo generic = s_swapBytesMethodInfo.MakeGenericMethod(methodGeneric);
                    object tempField = info.GetValue(original);
                    tempField = generic.Invoke(null, new object[] { tempField });
                    info.SetValue(returnObj, tempField);
                }
            }

            return (T)returnObj;
        }


        /// <summary>
        /// Swaps the two bytes of a 16-bit value: 0x1234 becomes 0x3412.
        /// </summary>
        [CLSCompliant(false)]
        public static void SwapEndian(ref UInt16 x) {
            x = (UInt16)((x >> 8 & 0xFF) | (x << 8 & 0xFF00));
        }

        public static void SwapEndian(ref Int16 x) {
            // x is widened to int with its sign, and the masks drop the copied sign bits: -2
            // (0xFFFE) gives 0x00FF | 0xFE00 = 0xFEFF, which casts back to -257.
            x = (Int16)((x >> 8 & 0xFF) | (x << 8 & 0xFF00));
        }

        [CLSCompliant(false)]
        public static void SwapEndian(ref UInt32 x) {
            // Moves each byte to its mirror position: 0x12345678 becomes 0x78563412.
            x = ((x >> 24) & 0x000000ff) | ((x >> 8) & 0x0000ff00) |
                         ((x << 8) & 0x00ff0000) | ((x << 24) & 0xff000000);
        }

        public static void SwapEndian(ref Int32 x) {
            // Break to UInt32 as we don't want the high order bit to be copied.
            UInt32 temp = (UInt32)x;
            // The cast back reinterprets the bits, so 255 (0x000000FF) becomes 0xFF000000, a
            // negative value.
            x = (Int32)((temp >> 24 & 0x000000FF) | (temp >> 8 & 0x0000FF00) |
                         (temp << 8 & 0x00FF0000) | (temp << 24 & 0xFF000000));
        }

        [CLSCompliant(false)]
        public static void SwapEndian(ref UInt64 x) {
            x = (x >> 56 & 0x00000000000000FF) | (x >> 40 & 0x000000000000FF00) |
                         (x >> 24 & 0x0000000000FF0000) | (x >> 8 & 0x00000000FF000000) |
                         (x << 8 & 0x000000FF00000000) | (x << 24 & 0x0000FF0000000000) |
                         (x << 40 & 0x00FF000000000000) | (x << 56 & 0xFF00000000000000);
        }

        public static void SwapEndian(ref Int64 x) {
            // Break to UInt64 as we don't want the high order bit to be copied.
            UInt64 temp = (UInt64)x;
            x = (Int64)((temp >> 56 & 0x00000000000000FF) | (temp >> 40 & 0x000000000000FF00) |
                         (temp >> 24 & 0x0000000000FF0000) | (temp >> 8 & 0x00000000FF000000) |
                         (temp << 8 & 0x000000FF00000000) | (temp << 24 & 0x0000FF0000000000) |
                         (temp << 40 & 0x00FF000000000000) | (temp << 56 & 0xFF00000000000000));
        }

        //Unsafe code to swich endeness in a float...
        public unsafe static void SwapEndian(ref float x) {
            // Pins x so its address cannot move while it is read through a pointer, since the ref
            // may point into a heap object.
            fixed (float* floatPointer = &x) {
                // Reads the same four bytes as a UInt32 with no numeric conversion: 1.0f has the
                // bits 0x3F800000 and comes out as the bits 0x0000803F.
                UInt32* tempPointer = (UInt32*)floatPointer;
                UInt32 temp = *tempPointer;
                SwapEndian(ref temp);
                x = *((float*)&temp);
            }
        }

        //Unsafe code to swich endeness in a double...
        public unsafe static void SwapEndian(ref double x) {
            fixed (double* doublePointer = &x) {
                UInt64* tempPointer = (UInt64*)doublePointer;
                UInt64 temp = *tempPointer;
                SwapEndian(ref temp);
                x = *((double*)&temp);
            }
        }

        /// <summary>
        /// Open generic SwapBytes&lt;T&gt;, closed at run time for each nested struct field type.
        /// </summary>
        private static readonly MethodInfo s_swapBytesMethodInfo;

        static ByteSwapper() {
            Type info = typeof(ByteSwapper);
            MethodInfo[] methods = info.GetMethods();

            foreach (MethodInfo method in methods) {
                // GetMethods returns public methods only, and SwapBytes<T> is the one generic
                // method of that name, so the byte-array overload is passed over.
                if (method.IsPublic && method.IsGenericMethod && method.Name == "SwapBytes") {
                    s_swapBytesMethodInfo = method;
                    break;
                }
            }
        }
    }
}
