/*
 * Declares a configuration contract that exposes a settable list of user profile property names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MMCP
{
    public interface IMMCPConfig
    {
        IEnumerable<string> ProfileProperties { get; set; }
    }
}
