/*
 * A deployment target with a name, unique id, address, status and online and local-computer flags.
 * ToString returns Name, so lists display the name.
 */
using System;

namespace FAT.Application.Models
{
    public class DeploymentItem : DomainObject
    {
        public string Name { get; set; }

        public Guid TargetUid { get; set; }

        public string IPAddress { get; set; }

        public string Status { get; set; }

        public bool IsOnline { get; set; }

        public bool IsLocalComputer { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
