//================================================================
//! A file sent with a JIRA ticket created from a user report.
//================================================================
public class JIRAReportAttachment
{
  public string Name { get; }
  public string FileName { get; }
  public string ContentType { get; }
  public byte[] Data { get; }

  public JIRAReportAttachment(string name, string fileName, string contentType, byte[] data)
  {
    Name = name;
    FileName = fileName;
    ContentType = contentType;
    Data = data;
  }
}
