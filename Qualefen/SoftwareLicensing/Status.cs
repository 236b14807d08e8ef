namespace Qualefen.SoftwareLicensing
{
	/// The license status codes.
	public enum Status
	{
		/// Success. The execution of the function succeeded
		StatusOk=0x0000,
		/// Invalid address. The address specified (such as vendorCode) is 
		/// not a valid pointer.
		InvalidAddress=0x0001,
		/// Invalid feature id. The feature does not exist.
		InvalidFeature=0x0002,
		/// Not enough memory. Memory allocation required by the execution of
		/// API function fails.
		NotEnoughMemory=0x0003,  
		/// Too many open features. The limit on the number of features that 
		/// can be open simultaneously has been exceeded.
		TooManyOpenFeatures=0x0004,
		/// Access denied. Caller cannot produce the feature credentials 
		/// (vendor code).
		AccessDenied=0x0005,
		/// Incompatible feature. The API function called cannot be used with 
		/// the specified feature type.
		IncompatibleFeature=0x0006,
		/// Container not found. Update failed because V2C file isn't for this
		/// container.
		ContainerNotFound=0x0007,
		/// <summary>
		/// Shares the value 0x0007 with ContainerNotFound, so converting this value back to a name
		/// may give either one, and a switch cannot list both.
		/// </summary>
		HaspNotFound=0x0007,
		/// Buffer too short (overflow). A buffer is too small to contain the 
		/// data to be returned.
		BufferTooShort=0x0008,
		/// Invalid handle. Specified feature handle is not valid.
		InvalidHandle=0x0009,
		/// Invalid/corrupted file image. A V2C file update has failed due to
		/// a problem with the format of the update file.
		InvalidFile=0x000A,
		/// Obsolete driver version (older than required). A newer driver 
		/// version is required to complete this operation. 
		DriverTooOld=0x000B,
		/// Function requires RTC/HW clock. This hardware does not have 
		/// real-time clock, or it does not have new enough
		/// firmware, or it is a legacy hardware.
		NoTime=0x000C,
		/// System error. An unexpected error has occurred; system-related.
		SystemError=0x000D, 
		/// Driver not found. The HASP/Sentinel key
		/// support for the requested platform and operating system has not 
		/// been installed.
		DriverNotFound=0x000E,
		/// Invalid scope format. An invalid API scope was provided.
		InvalidFormat=0x000F,
		/// The requested type of access or function is not 
		/// supported by the feature.
		RequestNotSupported=0x0010,
		/// Invalid update protocol. An invalid or corrupted protocol was 
		/// provided to update a feature for a local HASP/Sentinel key.  
		InvalidUpdateObject=0x0011,
		/// Key not found. The V2C file does not contain a record for the
		/// specified Run-time environment.
		KeyIdNotFound=0x012,
		/// Invalid/corrupted update data.
		InvalidUpdateData=0x013,
		/// Operation Not Supported. This operation is no more supported because of current key-container setup.
		UpdateNotSupported=0x014,
		/// Invalid counter value in the V2C file.
		InvalidUpdateCounter=0x015,
		/// Invalid vendor code. API call with bad developer credentials—the 
		/// specified vendorCode is invalid.
		InvalidVendorCode=0x0016,
		/// Encryption/decryption not supported by license. This error occurs  
		/// when the feature you are trying to log into does not have 
		/// encryption/decryption as part of its permissions.
		EncryptionNotSupported=0x0017,
		/// Invalid or corrupted clock setting.
		InvalidTime=0x0018,
		/// No battery power. The HASP/Sentinel key was asked to update the clock 
		/// in a non-volatile device that relies on a battery for maintaining
		/// time when the hardware is unplugged. 
		NoBatteryPower=0x0019,
		/// V2C does not have ack data. This V2C file is a cancel response V2C 
		/// with no payload to encode an ACK/response.
		UpdateNoAckSpace=0x001A,
		/// <summary>
		/// The numbering has no gaps up to 0x50, then jumps to 0x190 and higher; a code not listed
		/// here still casts to Status but has no name.
		/// </summary>
		TerminalServiceDetected=0x001B,
		/// Not implemented - use newer API. Calling an API function not 
		/// implemented in the current driver.
		FeatureNotImplemented=0x001C,
		/// Unknown encryption algorithm. The API call required an unknown 
		/// algorithm.
		UnknownAlgorithm=0x001D,
		/// The HASP/Sentinel key ability to digitally sign with a feature 
		/// (public/private key) is not valid. 
		InvalidSignature=0x001E,
		/// The API function was unable to find a feature.
		FeatureNotFound=0x001F,
		/// Unable to write to the Log.
		NoLog=0x0020,
		/// An error occurred while the client was communicating with the 
		/// local HASP/Sentinel key through the driver.
		LocalCommErr=0x0021,
		/// The API function call used an unknown Vendor Code.
		UnknownVcode=0x0022,
		/// Invalid scope XML format.
		InvalidXmlSpec=0x0023,
		/// Invalid/unsupported scope XML.
		InvalidXmlScope=0x0024,
		/// Too many concurrent HASP keys are already being accessed.
		TooManyKeys=0x0025,
		/// <summary>
		/// The code lists both TooManyKeys and TooManyUsers as separate values, 0x25 and 0x26.
		/// </summary>
		TooManyUsers=0x0026,
		/// Session closed. Broken network connection with the Admin Control 
		/// Center or the network server.
		BrokenSession=0x0027,
		/// An error occurred while sending and/or receiving information 
		/// to/from the network server. 
		RemoteCommErr=0x0028,
		/// The application is using a feature that has expired.
		FeatureExpired=0x0029,
		/// The client library requires a newer version of the server.  
		TooOldLM=0x002a,
		/// A hardware, driver or communication error occurred.
		DeviceError=0x002b,
		/// Update file reuse detected. Encountered an attempt to reapply an 
		/// update that was previously applied on the target HASP/Sentinel key.
		UpdateBlocked=0x002c,
		/// Error in clock communication.
		TimeError=0x002d,
		/// Secure channel is not ready
		SecureChannelError=0x002e,
		/// The Admin Control Center or network server encountered a license 
		/// database that cannot be read.
		CorruptStorage=0x002f,
		/// The Static / Dynamic vendor library for a given setup is not found.
		VendorLibNotFound=0x30,
		/// Invalid vendor library loaded. Static / Dynamic vendor library is 
		/// corrupted or not compatible with the client library
		InvalidVendorLib=0x31,
		/// Given Scope doesn't match any existing data on server.
		EmptyScopeResults=0x32,
		/// A virtual machine environment is detected.
		VMDetected=0x33,
		/// The hardware key configuration and the V2C don't match.
		HardwareModified=0x34,
		/// API request was denied by end user.
		UserDenied=0x35,
		/// Update file is too old. A newer update version is required to 
		/// successfully apply update on the target hardware.
		UpdateTooOld=0x36,
		/// Update file is too new. An older update version is required to 
		/// successfully apply update on the target hardware.
		UpdateTooNew=0x37,
		/// <summary>
		/// Value 0x38 sits between UpdateTooNew and UploadError.
		/// </summary>
		VendorlibOld=0x38,
		/// Error uploading response file to a remote server.
		UploadError=0x39,
		/// Remote update failed because V2C file wasn't generated with this C2V
		InvalidRecipient=0x3a,
		/// Update file was not generated with the detach action that the user intended to apply
		InvalidDetachAction=0x3b,
		/// The client has too many products open simultaneously. 
		TooManyProducts=0x3c,
		/// Performing session management (login/logout) with an unknown or unsupported product id.
		InvalidProduct=0x3d,
		/// The C2V file is unreadable
		UnknownRecipient=0x3e,
		/// The runtime duration specified in the reserialize operation
		/// was not within the allowed range or was invalid syntactically.
		InvalidDuration=0x3f,
		/// Detected a clone of an existing HASP/Sentinel key.
		CloneDetected=0x40,
		/// The update data was rejected by the HASP/Sentinel key because it has already been applied to the onboard state.
		UpdateAlreadyAdded=0x41,
		/// The HASP/Sentinel key is currently non-active.
		HaspInactive=0x42,
		/// No detachable features are available.
		NoDetachableFeature=0x43,
		/// Too many Hosts have requested mutual detach in the current single transaction
		TooManyHosts=0x44,
		/// Rehost not allowed
		RehostNotAllowed=0x45,
		/// Rehostable license already fully rehosted
		LicenseRehosted=0x46,
		/// Rehostable license previously updated already applied.
		RehostAlreadyApplied=0x47,
		/// Cannot read license file
		CannotReadFile=0x48,
		/// Extension not allowed
		ExtensionNotAllowed=0x49,
		/// Detach not allowed
		DetachDisabled=0x4a,
		/// Rehost not allowed
		RehostDisabled=0x4b,
		/// Found previously detached license(s)
		DetachedLicenseFound=0x4c,
		/// Recipient is on an old lm version
		RecipientOldLm=0x4d,
		/// Key ID mismatch in secure store.
		SecureStoreIdMismatch=0x4e,
		/// Duplicate hostname
		DuplicateHostname=0x4f,
		/// MissingLM
		MissingLM=0x50,
		/// API dynamic lib does not exist.
		NoApiDylib=0x190,
		/// Invalid API dynamic library
		InvApiDylib=0x191,
		/// Invalid session handle.
		InvalidObject=0x1f4,
		/// One or more of the API parameters are out of range or otherwise 
		/// incorrect.
		InvalidParameter=0x1f5,
		/// Attempting to log into a session that is already established.
		AlreadyLoggedIn=0x1f6,
		/// Attempting to log out from a session that was properly shut down.
		AlreadyLoggedOut=0x1f7,
		/// A call to another support routine failed.
		OperationFailed=0x20d,
		/// No such extension block.
		NoExtensionBlock=0x258,
		/// The specified port type is not supported.
		InvalidPortType=0x28A,
		/// <summary>
		/// Follows InvalidPortType in the 0x28A range.
		/// </summary>
		InvalidPort=0x28B,
		/// <summary>
		/// Has no comment of its own; it is the last value in the 0x28A range.
		/// </summary>
		HaspDotNetDllBroken=0x28C,
		/// Not implemented on the platform the API is called from.
		NotImplemented=0x2BA,
		/// Internal API error.
		InternalError=0x2BB,
	}
}
