/*
 * Groups the state of one HTTP request: the HttpWebRequest, its response and response stream, a
 * 1024-byte read buffer and a StringBuilder, with the request and stream starting null.
 */
using System.Text;
using System.Net;
using System.IO;

namespace mibeRio.commonclass
{
    public class RequestState
    {
        // This class stores the State of the request.
        const int BUFFER_SIZE = 1024;
        public StringBuilder requestData;
        public byte[] BufferRead;
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;
        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            requestData = new StringBuilder("");
            request = null;
            streamResponse = null;
        }
    }
}
