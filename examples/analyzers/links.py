###; Analyzer Body;
### Name Links
### ContentType text/html; application/xhtml+xml
### Author Iron Web Analyzer
### Description Follows every link of an HTML page and warns when the page has no title.
html = Content.AsHtml
if html is not None:
    for a in html.GetElementByTag("a"):
        href = a.GetAttributeValue("href", "")
        if href != "":
            Content.AddUrl(href)
    if len(list(html.GetElementByTag("title"))) == 0:
        Content.AddMessage("The page has no title", "w")
