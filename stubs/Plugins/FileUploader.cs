// Stands in for Plugin.FileUploader: UploadFileAsync posts the file as multipart/form-data with
// HttpClient (headers as request headers, parameters as form fields) and returns status and body.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader.Abstractions
{
    public class FilePathItem
    {
        public FilePathItem(string fieldName, string path) { FieldName = fieldName; Path = path; }
        public string FieldName { get; }
        public string Path { get; }
    }

    public class FileUploadResponse
    {
        public FileUploadResponse(string message, int statusCode, string tag = null, IReadOnlyDictionary<string, string> headers = null)
        { Message = message; StatusCode = statusCode; Tag = tag; Headers = headers; }
        public string Message { get; }
        public int StatusCode { get; }
        public string Tag { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }
    }

    public interface IFileUploader
    {
        Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null);
    }
}

namespace Plugin.FileUploader
{
    public static class CrossFileUploader
    {
        public static IFileUploader Current { get; } = new FileUploaderImplementation();
    }

    class FileUploaderImplementation : IFileUploader
    {
        static readonly HttpClient Http = new HttpClient();

        public async Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null)
        {
            using (var content = boundary == null ? new MultipartFormDataContent() : new MultipartFormDataContent(boundary))
            using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
            {
                foreach (var p in parameters ?? new Dictionary<string, string>())
                    content.Add(new StringContent(p.Value ?? ""), p.Key);
                var file = new StreamContent(File.OpenRead(fileItem.Path));
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                content.Add(file, fileItem.FieldName, Path.GetFileName(fileItem.Path));
                foreach (var h in headers ?? new Dictionary<string, string>())
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var responseHeaders = response.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                    return new FileUploadResponse(body, (int)response.StatusCode, null, responseHeaders);
                }
            }
        }
    }
}
