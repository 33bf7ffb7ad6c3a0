/*
 * Enums for analysis mode, message severity, proxy choice and URL download state. AnalyzerManager
 * tags runner failures with Error and unresolvable related URLs with Warning.
 */
namespace WebAnalyzer.UrlInfo
{
    public enum AnalyzeModes
    {
        FullAnalyze,
        HeadAnalyze,
        NotAnalyze
    }

    public enum MessageTypes
    {
        Normal,
        Warning,
        Error,
        Analyzer
    }
    public enum ProxyModes
    {
        NoProxy,
        SystemProxy,
        SpecifiedProxy
    }
    public enum UrlDownloadStatuses
    {
        NotAvailable,
        HeadRecieved,
        ContentRecieved,
        FatalError,
        Downloading,
        Canceled
    }

}
