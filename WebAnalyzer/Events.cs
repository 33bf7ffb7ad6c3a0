/*
 * Declares the callback that AnalyzerManager.AnalyzeFinished uses to hand back analyzed content.
 */
namespace WebAnalyzer
{
    public delegate void UrlContentEventHandler(object Sender, UrlContentEventHandlerArg e);
}
