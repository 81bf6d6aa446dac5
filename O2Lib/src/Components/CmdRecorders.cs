/*
 * Forwards each Record and Unrecord call to every recorder given to the constructor, in array
 * order, so several recorders act as one ICmdRecorder.
 */
using FrozenLib;

namespace O2Lib.Components
{
  public class CmdRecorders : ICmdRecorder
  {
    public CmdRecorders(params ICmdRecorder[] recorders)
    {
      // The array is stored as given; if it is empty, both calls do nothing.
      this.recorders=recorders;
    }
    private readonly ICmdRecorder[] recorders;

    public void Record(INode target, string keyword, FinderResult[] results)
    {
      foreach (ICmdRecorder r in recorders)
        r.Record(target, keyword, results);
    }

    public void Unrecord(INode target, string keyword, FinderResult[] results)
    {
      foreach (ICmdRecorder r in recorders)
        r.Unrecord(target, keyword, results);
    }
  }
}
