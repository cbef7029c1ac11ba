/*
 * Looks up a tag value on the EC2 instance this code runs on. It reads the instance ID and
 * availability zone from the instance metadata service, derives the region, and calls
 * DescribeInstances there. It then returns the first tag whose key matches case-insensitively.
 * IsEc2 is a separate probe of the metadata endpoint, and GetTagValue does not call it first.
 */
using System;
using System.Linq;
using System.Net;

namespace EnvironmentSettings
{
    public class EC2EnvironmentReader
    {
       
        public string GetTagValue(string tagName)
        {
            return GetTag(GetCurrentInstanceId(), tagName);
        }

        public bool IsEc2()
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(Amazon.Util.EC2InstanceMetadata.ServiceEndpoint);
                // HEAD asks only for the status, and any exception (timeout, unreachable endpoint,
                // error status) falls to the catch and yields false.
                webRequest.Method = "HEAD";
                var response = webRequest.GetResponse() as HttpWebResponse;
                var statusCode = response.StatusCode;
                response.Close();
                return statusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        private string GetCurrentInstanceId()
        {
            return Amazon.Util.EC2InstanceMetadata.InstanceId;
        }

        private string GetCurrentRegion()
        {
            var region = Amazon.Util.EC2InstanceMetadata.AvailabilityZone;
            // The zone's last letter is dropped to get the region, so "us-east-1a" becomes
            // "us-east-1".
            region = region.Substring(0, region.Length - 1);
            return region;
        }

        private string GetTag(string instanceId, string key)
        {
            // Makes SDK collections start empty rather than null, which the InstanceIds.Add call
            // below relies on.
            Amazon.AWSConfigs.InitializeCollections = true;
            var client = new Amazon.EC2.AmazonEC2Client(Amazon.RegionEndpoint.GetBySystemName(this.GetCurrentRegion()));
            var request = new Amazon.EC2.Model.DescribeInstancesRequest();
            request.InstanceIds.Add(instanceId);
            // Blocks the calling thread until the request completes.
            var response = client.DescribeInstancesAsync(request).Result;

            // could be null if the EC2 instance doesn't exist, if the tag doesn't exist,
            // or if the EC2's tag value is the empty string
            return response.Reservations
                .SelectMany(reservation => reservation.Instances)
                .Select(instance => instance.Tags.FirstOrDefault(t => string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase)))
                .Select(tag => tag == null ? null : (string.IsNullOrWhiteSpace(tag.Value) ? null : tag.Value))
                .FirstOrDefault();
        }
    }
}
