using System;
using System.IO;
using System.Net;

namespace DordaVio {
    public static class IPAddressExtensions {
        /// <summary>
        /// Attempts to guess a subnet mask by determining whether an IP address is a loopback, link local, etc.
        /// </summary>
        /// <param name="address">the address to guess the subnet for</param>
        /// <returns>The guessed subnet</returns>
        public static IPAddress GuessSubnetMask(this IPAddress address) {
            if(address==null) {
                throw new ArgumentNullException("address");
            }
            // Only the first two bytes are inspected. Every branch except 10.x.x.x yields
            // 255.255.0.0.
            byte[] addressBytes = address.GetAddressBytes();
            IPAddress subnetMask;
            if(addressBytes[0]==169&&addressBytes[1]==254) {
                // link local
                subnetMask=IPAddress.Parse("255.255.0.0");
            } else if(addressBytes[0]==10) {
                // Class A subnet
                subnetMask=IPAddress.Parse("255.0.0.0");
            } else if(addressBytes[0]==172&&(addressBytes[1]&0xf0)==0x10) {
                // Class B subnet
                subnetMask=IPAddress.Parse("255.255.0.0");
            } else if(addressBytes[0] == 192 && addressBytes[1] == 168) {
                // Class C subnet
                subnetMask=IPAddress.Parse("255.255.0.0");
            } else {
                // not a local address, just punt and call it a Class B
                subnetMask=IPAddress.Parse("255.255.0.0");
            }
            return subnetMask;
        }
        /// <summary>
        /// Writes this <see cref="IPAddress"/> in bytes to a <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/> to write the address to.</param>
        /// <param name="address">The <see cref="IPAddress"/> to write.</param>
        public static void Write(this BinaryWriter writer,IPAddress address) {
            if(writer==null) {
                throw new ArgumentNullException("writer");
            }
            if(address==null) {
                throw new ArgumentNullException("address");
            }
            byte[] addressBytes = address.GetAddressBytes();
            // The Int32 length prefix tells ReadIPAddress how many bytes follow. IPv4 takes 4 + 4
            // = 8 bytes in all, IPv6 4 + 16 = 20.
            writer.Write(addressBytes.Length);
            writer.Write(addressBytes);
        }
        /// <summary>
        /// Reads an <see cref="IPAddress"/> from a specified <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">A BinaryReader open at a region of bytes that ccan be read as an IP address</param>
        /// <returns>An <see cref="IPAddress"/> constructed from the read bytes.</returns>
        public static IPAddress ReadIPAddress(this BinaryReader reader) {
            if(reader==null) {
                throw new ArgumentNullException("reader");
            }
            // Expects the layout written by Write(IPAddress). IPAddress accepts only 4 or 16 bytes
            // and throws ArgumentException for any other count, including a short read at end of
            // stream.
            int addressBytesLength = reader.ReadInt32();
            return new IPAddress(reader.ReadBytes(addressBytesLength));
        }
        /// <summary>
        /// Determines whether a given subnet mask is valid for devices, that is, it is not all devices.
        /// </summary>
        /// <param name="subnetMask">The subnet mask to validate</param>
        /// <returns>true if the subnet is valid for devices, false if it is not (such as when 255.255.255.255, the all devices mask is used)</returns>
        public static bool IsSubnetMaskValidForDevices(this IPAddress subnetMask) {
            bool valid = false;
            byte[] bytes = subnetMask.GetAddressBytes();
            if(bytes.Length==4) {
                bool fullRow = true;
                int i = 0;
                for(; i<3&&fullRow; i+=1) {
                    byte octet = bytes[i];
                    for(int j = 0; fullRow&&j < 8; j += 1) {
                        fullRow = (octet&128)!=0;
                        octet <<= 1;
                    }
                    // After the leading ones are shifted out, a nonzero remainder means a 1
                    // follows a 0 within this octet.
                    valid = octet==0;
                }
                // Once an octet is not all ones, every later octet must be zero. The fourth octet
                // is checked only here.
                for(; i < 4 && valid; i += 1) {
                    valid = bytes[i]==0;
                }
            }
            return valid;
        }
    }
}
