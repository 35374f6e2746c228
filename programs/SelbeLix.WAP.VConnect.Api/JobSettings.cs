/*
 * Holds a job's settings; Items starts as an empty list, so callers can add to it straight away.
 */
using System.Collections.Generic;

/// <summary>
/// Settings of a job.
/// </summary>
internal sealed class JobSettings
{
  public JobSettings()
  {
    Items = new List<string>();
  }

  public string Name { get; set; }

  public string Label { get; set; }

  public string Tag { get; set; }

  public List<string> Items { get; set; }

  public string Source { get; set; }
}
