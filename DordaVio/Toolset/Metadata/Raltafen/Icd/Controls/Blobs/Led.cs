/*
 * Describes an LED that either shows a fixed color value or follows a named channel, as chosen by
 * Mode, and persists it in a versioned binary form. Save writes the version, then Mode, then only
 * the field that Mode uses. Create reads the same fields in the same order. Create reports data
 * saved by a newer version through the callback and returns null for it. An unknown Mode throws on
 * both read and write.
 */
using System;
using System.IO;


namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    public sealed class Led
    {
        /// <summary>
        /// Used only by Create, which fills the properties from the stream.
        /// </summary>
        private Led() {}

        internal Led(Int32 color)
        {
            Mode = LedMode.Color;
            Color = color;
            // Color LEDs get an empty Channel, not null.
            Channel = String.Empty;
        }

        internal Led(String channel)
        {
            Mode = LedMode.Channel;
            // Color is left at 0 for channel LEDs.
            Channel = channel;
        }

        internal static Led Create(
            BinaryReader reader,
            Action<String> addErrorMessage)
        {
            Led led = null;
            // The version number comes first, as Save writes it; versions up to the current one
            // are accepted.
            var version = reader.ReadInt32();
            if (version <= s_currentVersion)
            {
                led = new Led();
                led.Mode = reader.ReadEnum<LedMode>();
                switch (led.Mode)
                {
                    case LedMode.Color:
                        led.Color = reader.ReadInt32();
                        break;
                    case LedMode.Channel:
                        led.Channel = reader.ReadString();
                        break;
                    default:
                        // A mode value outside Color and Channel stops the load instead of
                        // returning a half-filled Led.
                        throw new UnexpectedEnumValueException(
                            "led.Mode",
                            (Int32)led.Mode,
                            typeof(LedMode));
                }
            }
            else
            {
                // No Led is built for newer data, so the caller gets null.
                addErrorMessage.Invoke(BlobResources.PersistenceVersionTooNew);
            }
            return led;
        }

        internal void Save(BinaryWriter writer)
        {
            writer.Write(s_currentVersion);
            // The field order here must match the order Create reads.
            writer.Write(Mode);
            switch(Mode)
            {
                case LedMode.Color:
                    writer.Write(Color);
                    break;
                case LedMode.Channel:
                    writer.Write(Channel);
                    break;
                default:
                    throw new UnexpectedEnumValueException(
                        "Mode",
                        (Int32)Mode,
                        typeof(LedMode));
            }
        }

        public LedMode Mode { get; private set; }
        public Int32 Color { get; private set; }
        public String Channel { get; private set; }

        private const Int32 s_currentVersion = 1;
    }
}
