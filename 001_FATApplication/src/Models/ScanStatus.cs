/*
 * A ScanStatusEnum as a filter value: two instances of the same status are equal, and it shows
 * as the status name.
 */
namespace FAT.Application.Models
{
    public class ScanStatus
    {
        public ScanStatus(ScanStatusEnum status)
        {
            Status = status;
        }

        public ScanStatusEnum Status { get; }

        public override bool Equals(object obj)
        {
            var other = obj as ScanStatus;
            return other != null && other.Status == Status;
        }

        public override int GetHashCode()
        {
            return Status.GetHashCode();
        }

        public override string ToString()
        {
            return Status.ToString();
        }
    }
}
