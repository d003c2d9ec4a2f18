/*
 * FileParameter bundles a stream with a file name and content type; ApiException keeps a status
 * code and raw body beside a message built from both.
 */
namespace ElneRa.Core.Cloud {
    using System = global::System;

    public class FileParameter {
        public FileParameter(System.IO.Stream data, string fileName, string contentType) {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public System.IO.Stream Data { get; private set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }
    }

    /// <summary>
    /// A non-success answer from the back end, with its status code and body.
    /// </summary>
    public class ApiException : System.Exception {
        public ApiException(string message, int statusCode, string response, System.Exception innerException = null)
            : base(string.IsNullOrEmpty(response) ? message : $"{message}: {response}", innerException) {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; private set; }

        public string Response { get; private set; }
    }
}
