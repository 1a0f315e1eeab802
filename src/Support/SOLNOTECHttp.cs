/*
 * One HTTP connection to a device. Link only sets up the base address, the timeout and the
 * method; getString sends a request to the base address and a path, and tells through Answered,
 * Succeeded, Status and NoAnswerReason how it went. A device that does not answer is told by
 * NoAnswerReason alone; any other exception, such as a wait cut short by Dispose, also goes to
 * onException.
 */
using System;
using System.Net.Http;
using System.Threading;

namespace SOLNOTEC.Support;

public class SOLNOTECHttp : IDisposable
{
    public Action<string> onConsole;

    public Action<string, Exception> onException;

    /// <summary>
    /// How many seconds a request waits for its answer.
    /// </summary>
    public int TimeOut = 5;

    private readonly HttpClient client;

    private readonly bool keepAlive;

    private readonly CancellationTokenSource disposed = new CancellationTokenSource();

    private Uri baseUri;

    private HttpMethod method = HttpMethod.Get;

    public bool Answered { get; private set; }

    public bool Succeeded { get; private set; }

    public int Status { get; private set; }

    public string NoAnswerReason { get; private set; } = string.Empty;

    /// <param name="checkCertificate">False accepts any server certificate, as devices sign their own.</param>
    /// <param name="keepAlive">False closes the connection after each answer.</param>
    public SOLNOTECHttp(bool checkCertificate, bool keepAlive)
    {
        SocketsHttpHandler handler = new SocketsHttpHandler();
        if (!checkCertificate)
        {
            handler.SslOptions.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }
        client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        this.keepAlive = keepAlive;
    }

    /// <summary>
    /// Returns false when the address is not an absolute URI or the method is not a method name.
    /// </summary>
    public bool Link(string uri, int seconds, string method)
    {
        onConsole?.Invoke("http: link " + uri);
        if (!Uri.TryCreate(uri, UriKind.Absolute, out baseUri) || string.IsNullOrWhiteSpace(method))
        {
            return false;
        }
        TimeOut = seconds;
        this.method = new HttpMethod(method);
        return true;
    }

    /// <summary>
    /// Tries up to tries times while there is no answer. Returns the answer's body, or null when
    /// there was none.
    /// </summary>
    public string getString(string path, int tries)
    {
        Answered = Succeeded = false;
        Status = 0;
        NoAnswerReason = "not linked";
        for (int i = 0; i < tries && baseUri != null && !Answered; i++)
        {
            using CancellationTokenSource wait = CancellationTokenSource.CreateLinkedTokenSource(disposed.Token);
            wait.CancelAfter(TimeSpan.FromSeconds(TimeOut));
            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(method, new Uri(baseUri, path));
                request.Headers.ConnectionClose = !keepAlive;
                using HttpResponseMessage response = client.Send(request, wait.Token);
                Answered = true;
                Status = (int)response.StatusCode;
                Succeeded = response.IsSuccessStatusCode;
                return response.Content.ReadAsStringAsync(wait.Token).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !disposed.IsCancellationRequested))
            {
                NoAnswerReason = ex is HttpRequestException ? ex.Message : "no answer in " + TimeOut + " s";
            }
            catch (Exception ex)
            {
                NoAnswerReason = ex.Message;
                onException?.Invoke("http: request exception.", ex);
            }
        }
        return null;
    }

    public void Dispose()
    {
        disposed.Cancel();
        client.Dispose();
    }
}

