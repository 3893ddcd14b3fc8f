using Microsoft.Extensions.Logging;

namespace IXTEREN.Lib.Gmud.Managers
{
    /// <summary>
    /// Downloads delivery packages through the HttpClient it is given.
    /// </summary>
    public class DownloadManager
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<DownloadManager> _logger;

        public DownloadManager(HttpClient httpClient, ILogger<DownloadManager> logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Writes the response to the file, replacing it; a failed status throws before the file is touched.
        /// </summary>
        public async Task DownloadFileAsync(string url, string path)
        {
            _logger.LogInformation("Baixando '{Url}' para '{Path}'", url, path);
            using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            await using var arquivo = File.Create(path);
            await response.Content.CopyToAsync(arquivo);
            _logger.LogInformation("Download concluído: '{Path}'", path);
        }
    }
}
