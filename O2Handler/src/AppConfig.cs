/*
 * Holds the application's settings in one object: nested config sections, key commands, save
 * delays, a GC interval, the icon cache minimum and the activation hotkey. The four section
 * setters reject null, and each section starts as a default instance, so those getters return
 * non-null. Setting the hotkey or its enabled flag raises a matching event. ApplyOldConfig moves a
 * value from the deprecated DeepFinder property into MainFinder.
 */
using System;
using System.Resources;
using System.Windows.Input;

using FrozenLib;
using FrozenLib.IO;
using FrozenLib.Threading;
using O2Handler.Components.KeyCommands;
using O2Handler.Configs;
using O2Lib;
using O2Lib.Components;
using O2Lib.UI;

namespace O2Handler
{
  public class AppConfig : AppConfigBase<AppConfig>
  {
    private CmdLineLogicConfig cmdLineLogic = new CmdLineLogicConfig();
    private MainFinderConfig mainFinder = new MainFinderConfig();
    private Wpf.CmdLineWindowConfig cmdLineWindow = new Wpf.CmdLineWindowConfig();

    public CmdLineLogicConfig CmdLineLogic
    {
      get { return cmdLineLogic; }
      set
      {
        if (value == null) throw new ArgumentNullException("value");
        cmdLineLogic = value;
      }
    }

    public MainFinderConfig MainFinder
    {
      get { return mainFinder; }
      set
      {
        if (value == null) throw new ArgumentNullException("mainFinder");
        mainFinder = value;
      }
    }

    public Wpf.CmdLineWindowConfig CmdLineWindow
    {
      get { return cmdLineWindow; }
      set
      {
        if (value == null) throw new ArgumentNullException("value");
        cmdLineWindow = value;
      }
    }

    /// <summary>
    /// Starts as an empty array rather than null, so callers can enumerate it without a null check;
    /// as a public field it has no setter guard.
    /// </summary>
    public Components.KeyCommands.KeyCommandXml[] KeyCommands = new Components.KeyCommands.KeyCommandXml[0];
    
    /// <summary>
    /// Defaults are 10 seconds here and 60 seconds for history and recents; none of these delay
    /// setters checks its value.
    /// </summary>
    private DelayRange cmdDbSaveDelay = new DelayRange(TimeSpan.FromSeconds(10));

    public DelayRange CmdDbSaveDelay
    {
      get { return cmdDbSaveDelay; }
      set { cmdDbSaveDelay = value; }
    }

    private DelayRange historySaveDelay = new DelayRange(TimeSpan.FromSeconds(60));

    public DelayRange HistorySaveDelay
    {
      get { return historySaveDelay; }
      set { historySaveDelay = value; }
    }
    
    private DelayRange recentsSaveDelay = new DelayRange(TimeSpan.FromSeconds(60));

    public DelayRange RecentsSaveDelay
    {
      get { return recentsSaveDelay; }
      set { recentsSaveDelay = value; }
    }
    
    private RecentsNsConfig recents = new RecentsNsConfig();

    public RecentsNsConfig Recents
    {
      get { return recents; }
      set
      {
        if (value == null) throw new ArgumentNullException("value");
        recents = value;
      }
    }
    
    /// <summary>
    /// Assigned from a TimeSpan through TimeSpanXml's implicit conversion; the default is 120
    /// seconds.
    /// </summary>
    private FrozenLib.IO.SerializableTypes.TimeSpanXml gcTimeSpan = TimeSpan.FromSeconds(120);

    public FrozenLib.IO.SerializableTypes.TimeSpanXml GCTimeSpan
    {
      get { return gcTimeSpan; }
      set { gcTimeSpan = value; }
    }

    private int minIconCacheCount = 256;

    public int MinIconCacheCount
    {
      get { return minIconCacheCount; }
      set {
        // Zero is allowed; only negative counts are rejected.
        if (value < 0) throw new ArgumentOutOfRangeException("value");
        minIconCacheCount = value;
      }
    }

    private KeySet activateKey = new KeySet(Key.LWin, ModifierKeys.Control | ModifierKeys.Windows);

    public KeySet ActivateKey
    {
      get { return activateKey; }
      set
      {
        // The field is set before the event fires, so handlers see the new key; the event fires on
        // every set, even when the value is unchanged.
        activateKey = value;
        if (ActivateKeyChanged != null)
          ActivateKeyChanged(this, EventArgs.Empty);
      }
    }

    public event EventHandler ActivateKeyChanged;

    private bool activateKeyEnabled = true;

    public bool ActivateKeyEnabled
    {
      get { return activateKeyEnabled; }
      set
      {
        activateKeyEnabled = value;
        if (ActivateKeyEnabledChanged != null)
          ActivateKeyEnabledChanged(this, EventArgs.Empty);
      }
    }

    public event EventHandler ActivateKeyEnabledChanged;

    private bool notifyIconVisible = true;

    public bool NotifyIconVisible
    {
      get { return notifyIconVisible; }
      set { notifyIconVisible = value; }
    }

    #region deprecated

    [Obsolete]
    public O2Lib.DeepFinderConfig DeepFinder
    {
      get { return deepFinderOld; }
      set { deepFinderOld = value; }
    }

    private O2Lib.DeepFinderConfig deepFinderOld;

    #endregion

    /// <summary>
    /// Moves a value set through the deprecated DeepFinder into MainFinder.DeepFinder and clears
    /// it, so a repeat call does nothing and DeepFinder then reads null; calling before that value
    /// is set carries nothing over.
    /// </summary>
    public void ApplyOldConfig()
    {
      if (deepFinderOld != null)
      {
        mainFinder.DeepFinder = deepFinderOld;
        deepFinderOld = null;
      }
    }
    
    public static bool GetDebugMode()
    {
      return false;
    }
  }
}
