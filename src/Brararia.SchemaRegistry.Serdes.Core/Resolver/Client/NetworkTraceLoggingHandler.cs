/*
 * Wraps an inner HTTP handler so that, when the logger has Debug enabled, each request and its
 * response are written to the log as a text block of status line, headers and body. SendAsync
 * captures the request text before forwarding and the response text after. Each capture sits in
 * its own try block, so a logging failure becomes a warning instead of failing the call, while
 * cancellation still propagates. Both capture methods share the header redaction set and pass the
 * body to one helper, which applies the per-direction switch and the size limit from the options.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brararia.SchemaRegistry.Serdes.Core.Logging;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client
{
    /// <summary>
    /// Custom HTTP message handler for network tracing and logging.
    /// </summary>
    internal class NetworkTraceLoggingHandler : DelegatingHandler
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Read on each body capture. LogRequestBodies and LogResponseBodies choose which
        /// directions show a body, and NetworkTraceMaxLogSize caps the bytes shown, with zero or
        /// below meaning no cap.
        /// </summary>
        private readonly NetworkTraceLoggingOptions _options;

        // Headers that should be redacted for security
        private static readonly System.Collections.Generic.HashSet<string> SensitiveHeaders =
            new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Authorization", "Cookie", "Set-Cookie", "X-API-Key", "Proxy-Authorization"
            };

        public NetworkTraceLoggingHandler(HttpMessageHandler innerHandler, ILogger logger, NetworkTraceLoggingOptions options)
            : base(innerHandler)
        {
            // Both dependencies are required and a null throws here, so SendAsync never has to
            // check them.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Check if debug logging is enabled before capturing content
            if (!_logger.IsEnabled(LogLevel.Debug))
            {
                // With Debug off the request passes straight through and no headers or content are
                // read for tracing.
                return await base.SendAsync(request, cancellationToken);
            }

            // Check for cancellation early
            cancellationToken.ThrowIfCancellationRequested();

            // Log request with content
            try
            {
                var requestLog = await CaptureRequestLogAsync(request);
                _logger.Debug(requestLog);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _logger.Warn($"Failed to log HTTP request: {ex.Message}");
                // Continue with original request
            }

            // The request is sent even if capturing its log failed above, because that catch
            // swallows every exception except cancellation.
            var response = await base.SendAsync(request, cancellationToken);

            // Log response with content
            try
            {
                // Captured only after the inner handler returns, so the status and headers logged
                // are the ones actually received.
                var responseLog = await CaptureResponseLogAsync(response);
                _logger.Debug(responseLog);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _logger.Warn($"Failed to log HTTP response: {ex.Message}");
                // Continue and return original response
            }

            return response;
        }

        private async Task<string> CaptureRequestLogAsync(HttpRequestMessage request)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"HTTP Request: {request.Method} {request.RequestUri}");

            // Log request headers
            sb.AppendLine("Headers:");
            foreach (var header in request.Headers)
            {
                // Names are compared case-insensitively, so "authorization" is hidden just like
                // "Authorization". Only request and response headers go through this check; the
                // content headers in the loop below are written without it.
                string headerValue = SensitiveHeaders.Contains(header.Key)
                    ? "[REDACTED]"
                    : string.Join(", ", header.Value);
                sb.AppendLine($"  {header.Key}: {headerValue}");
            }

            // Log content headers and body
            if (request.Content != null)
            {
                // Log content headers
                foreach (var header in request.Content.Headers)
                {
                    var headerValue = string.Join(", ", header.Value);
                    sb.AppendLine($"  {header.Key}: {headerValue}");
                }

                // Log body
                var body = await CaptureBodyLogAsync(request.Content, _options.LogRequestBodies);
                sb.Append(body);
            }
            else
            {
                sb.AppendLine("Body: [Empty]");
            }

            return sb.ToString();
        }

        private async Task<string> CaptureResponseLogAsync(HttpResponseMessage response)
        {
            var sb = new StringBuilder();
            // The status code is cast to int so it prints as a number, for example "404 Not
            // Found", rather than as the enum name.
            sb.AppendLine($"HTTP Response: {(int)response.StatusCode} {response.ReasonPhrase}");

            // Log response headers
            sb.AppendLine("Headers:");
            foreach (var header in response.Headers)
            {
                string headerValue = SensitiveHeaders.Contains(header.Key)
                    ? "[REDACTED]"
                    : string.Join(", ", header.Value);
                sb.AppendLine($"  {header.Key}: {headerValue}");
            }

            // Log content headers and body
            if (response.Content != null)
            {
                // Log content headers
                foreach (var header in response.Content.Headers)
                {
                    var headerValue = string.Join(", ", header.Value);
                    sb.AppendLine($"  {header.Key}: {headerValue}");
                }

                // Log body
                var body = await CaptureBodyLogAsync(response.Content, _options.LogResponseBodies);
                sb.Append(body);
            }
            else
            {
                sb.AppendLine("Body: [Empty]");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns one newline-terminated line. The checks run in order: switch off, no content,
        /// declared length zero, declared length over the limit. The bytes are then read and
        /// checked again, because Content-Length may be absent.
        /// </summary>
        private async Task<string> CaptureBodyLogAsync(HttpContent? content, bool shouldLog)
        {
            if (!shouldLog)
            {
                return "Body: [Body logging disabled]\n";
            }

            if (content == null)
            {
                return "Body: [Empty]\n";
            }

            var contentLength = content.Headers.ContentLength;
            if (contentLength == 0)
            {
                return "Body: [Empty]\n";
            }

            // Check size limits before reading to avoid memory issues
            if (_options.NetworkTraceMaxLogSize > 0 && contentLength.HasValue && contentLength.Value > _options.NetworkTraceMaxLogSize)
            {
                // Example: with a limit of 1024 and a Content-Length of 5000, the body is never
                // read and the line reports 5000 bytes against a limit of 1024.
                return $"Body: [Body too large: {contentLength.Value} bytes, limit is {_options.NetworkTraceMaxLogSize} bytes]\n";
            }

            // Any read failure other than cancellation is turned into a text line, so body
            // problems never reach SendAsync's catch.
            try
            {
                // Content can be read multiple times if buffered
                var bodyBytes = await content.ReadAsByteArrayAsync();

                // Check actual size after reading
                if (_options.NetworkTraceMaxLogSize > 0 && bodyBytes.Length > _options.NetworkTraceMaxLogSize)
                {
                    // Catches bodies with no declared length, since the check before reading needs
                    // a Content-Length value.
                    return $"Body: [Body too large: {bodyBytes.Length} bytes, limit is {_options.NetworkTraceMaxLogSize} bytes]\n";
                }

                if (bodyBytes.Length == 0)
                {
                    return "Body: [Empty]\n";
                }

                // Safe string conversion with error handling
                try
                {
                    // Encoding.UTF8 replaces invalid bytes with U+FFFD instead of throwing, so the
                    // check below on that character is what marks content as binary. A text body
                    // that itself contains U+FFFD is also reported as binary.
                    var bodyString = Encoding.UTF8.GetString(bodyBytes);

                    // Check if content appears to be binary
                    if (bodyString.Contains("�")) // Replacement character indicates invalid UTF-8
                    {
                        return $"Body: [Binary content: {bodyBytes.Length} bytes]\n";
                    }

                    // Example: a 12-byte JSON body yields "Body (12 bytes):" followed by the text
                    // on its own line.
                    return $"Body ({bodyBytes.Length} bytes):\n{bodyString}\n";
                }
                catch (DecoderFallbackException)
                {
                    return $"Body: [Binary content: {bodyBytes.Length} bytes]\n";
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                return $"Body: [Failed to read: {ex.Message}]\n";
            }
        }
    }
}
