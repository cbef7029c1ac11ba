/*
 * Provides the Get-MyTag cmdlet, which writes the current EC2 instance's value for the named tag,
 * or null when the tag is missing or blank.
 */
using System.Management.Automation;
using EnvironmentSettings;

namespace MyEc2Instance
{
    [Cmdlet(VerbsCommon.Get, "MyTag")]
    public class MyTag : Cmdlet
    {
        private string name;

        [Parameter(Mandatory = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        protected override void ProcessRecord()
        {
            // A new reader is created for each pipeline record, so each record triggers its own
            // metadata and EC2 calls.
            EC2EnvironmentReader reader = new EC2EnvironmentReader();
            
            string tagValue=reader.GetTagValue(Name);
           
            WriteObject(tagValue);
        }
    }
}
