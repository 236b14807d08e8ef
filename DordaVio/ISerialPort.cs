using System;
using System.IO.Ports;

namespace DordaVio
{
	/// <summary>
	/// Provides serial port communications interface using the .Net SerialPort class
	/// </summary>
	public interface ISerialPort : IDisposable
	{
		/// <summary>
		/// Closes the serial port connection
		/// </summary>
		void Close();

		/// <summary>
		/// Flushes the port, returning success or failure
		/// </summary>
		bool Flush();

		/// <summary>
		/// Opens a serial ort connection
		/// </summary>
		void Open();

		/// <summary>
		/// Synchronously reads data from the SerialPort input buffer.
		/// </summary>
		/// <param name="buffer">The byte array to read the data into.</param>
		/// <param name="offset">The byte offset in buffer at which to begin writing.</param>
		/// <param name="count">The maximum number of bytes to read.</param>
		int Read(byte[] buffer, int offset, int count);

		/// <summary>
		/// Synchronously writes data to the serial port.
		/// </summary>
		/// <param name="buffer">The byte array to write the data from.</param>
		/// <param name="offset">The byte offset to begin writing from.</param>
		/// <param name="count">The maximum number of bytes to write.</param>
		/// <returns>This method returns true for success, or false for error.</returns>
		bool Write(byte[] buffer, int offset, int count);

		/// <summary>
		/// Gets the number of bytes in the receive buffer.
		/// </summary>
		int BytesToRead { get; }

		/// <summary>
		/// Gets the state of the Carrier Detect line for the port.
		/// </summary>
		bool CDHolding { get; }

		/// <summary>
		/// Notifies a SerialPort object of changes to its carrier detect (CD) line.
		/// </summary>
		event EventHandler CDHoldingChanged;

		/// <summary>
		/// Indicates wether a seial port is open
		/// </summary>
		bool IsOpen { get; }

		/// <summary>
		/// Enables data reception on the Data Terminal Ready (DTR) line when setting to true,
		/// that is to indicate the serial device is ready to eccept data, and false otherwise.
		/// </summary>
		bool DtrEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Request to Send (RTS) signal is enabled
		/// during serial communication
		/// </summary>
		bool RtsEnabled { get; set; }

		/// <summary>
		/// Occurs when there is data in the serial input buffer awaiting collection.
		/// </summary>
		event EventHandler DataReceived;

		/// <summary>
		/// Gets or sets the standard length of data bits per byte.
		/// </summary>
		int DataBits { get; set; }

		/// <summary>
		/// Gets or sets the standard number of stop bits per byte.
		/// </summary>
		StopBits StopBits { get; set; }

		/// <summary>
		/// Gets the handshaking protocol for serial port transmission of data.
		/// </summary>
		Handshake Handshake { get; set; }			

		/// <summary>
		/// Gets the parity-checking protocol supported by the device
		/// </summary>
		Parity Parity { get; set; }

		/// <summary>
		/// Gets the port communication baud rate.
		/// </summary>
		int BaudRate { get; set; }

		/// <summary>
		/// Gets the port for communications, including but not limited to all available COM ports.
		/// </summary>
		string PortName { get; set; }
	}
}
