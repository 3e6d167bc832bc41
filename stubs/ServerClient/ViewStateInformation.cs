// Stand-in for the content server's view state DTO (a client library that can't be had here):
// only the members that the service reads.
using System;

namespace UBIK.Service.DTO.V480
{
    public class ViewStateInformation
    {
        public bool Online { get; set; }
        public DateTime? LastUpdateTriggered { get; set; }

        public override string ToString()
        {
            return string.Format("Online: {0}, LastUpdateTriggered: {1}", Online, LastUpdateTriggered);
        }
    }
}
