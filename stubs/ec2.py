# Stand-in for EC2, which can't be had here: the instance metadata service of one instance
# and the EC2 API's DescribeInstances, on 127.0.0.1.
# Usage: python3 stubs/ec2.py PORT INSTANCES_JSON INSTANCE_ID
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs
from xml.sax.saxutils import escape

port, instances, me = int(sys.argv[1]), json.load(open(sys.argv[2])), sys.argv[3]
metadata = {"/latest/meta-data/instance-id": me,
            "/latest/meta-data/placement/availability-zone": instances[me]["zone"]}


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, status=200):
        self.send_response(status)
        self.send_header("Content-Length", str(len(body.encode())))
        self.end_headers()
        self.wfile.write(body.encode())

    def do_HEAD(self):
        self.answer("")

    def do_PUT(self):
        self.answer("token")

    def do_GET(self):
        self.answer(metadata.get(self.path, ""), 200 if self.path in metadata else 404)

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode())
        asked = [v[0] for k, v in form.items() if k.startswith("InstanceId.")]
        items = "".join(
            "<item><instancesSet><item><instanceId>%s</instanceId><tagSet>%s</tagSet></item></instancesSet></item>"
            % (escape(i), "".join("<item><key>%s</key><value>%s</value></item>" % (escape(k), escape(v))
                                  for k, v in instances[i]["tags"].items()))
            for i in asked if i in instances)
        self.answer('<DescribeInstancesResponse xmlns="http://ec2.amazonaws.com/doc/2016-11-15/">'
                    "<reservationSet>%s</reservationSet></DescribeInstancesResponse>" % items)


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
