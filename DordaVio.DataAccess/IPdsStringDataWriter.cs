/*
 * Extends the string-typed data writer with methods that add events, region markers, named blobs
 * and constants.
 */
namespace DordaVio.DataAccess
{
    public interface IPdsStringDataWriter: IPdsDataWriter<string> 
    {
        void AddEvent(string name, long time, string message, int eventPriority, 
            byte[] eventInformation, byte[] eventData);

        void AddRegionMarker(long time, int regionNumber);

        void AddBlob (string name, System.ValueType guid, byte [] blobData);

        void AddConstant (string name, string comment, double value);
    }
}
