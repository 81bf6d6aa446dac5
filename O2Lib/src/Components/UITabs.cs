/*
 * Keeps an ordered, capped list of tabs with at most one active tab; an index of -1 means none is
 * active. New tabs go to the front and become active. ActiveTabIndex is the one place that flips
 * IsActive and raises ActiveTabChanged, and most other operations go through it. Removed tabs are
 * disposed, and the active selection is moved off a removed range first.
 */
using System;
using System.Runtime.CompilerServices;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib.Components {
  public abstract class UITabs<T> : IDisposable where T : class, IUITab {
    readonly NotifyList<T> tabs = new NotifyList<T>();
    int activeTabIndex = -1;
    int maxTabCount = 16;
    event ValueChangedEventHandler<T> activeTabChanged;

    protected abstract T NewTab();

    public void Dispose() {
      RemoveTabs(new IntRange(0, tabs.Count));
    }

    public INotifyList<T> Tabs {
      get => tabs;
    }

    public T ActiveTab {
      get => activeTabIndex == -1 ? null : tabs[activeTabIndex];
    }

    public event ValueChangedEventHandler<T> ActiveTabChanged {
      // Synchronized locks the instance while a handler is added or removed.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add => activeTabChanged += value;
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove => activeTabChanged -= value;
    }

    public int ActiveTabIndex {
      get => activeTabIndex;
      set {
        // -1 is allowed so the selection can be cleared; with no tabs it is the only valid value.
        if (value < -1 || tabs.Count <= value) {
          throw new ArgumentOutOfRangeException("value");
        }
        if (value == activeTabIndex) {
          return;
        }

        var lastTab = ActiveTab;
        if (ActiveTab != null) {
          ActiveTab.IsActive = false;
        }
        activeTabIndex = value;
        if (ActiveTab != null) {
          ActiveTab.IsActive = true;
        }

        if (activeTabChanged != null) {
          activeTabChanged(this, new ValueChangedEventArgs<T>(lastTab, ActiveTab));
        }
      }
    }

    public int MaxTabCount {
      get => maxTabCount;
      set {
        if (value <= 0) {
          throw new ArgumentOutOfRangeException("value");
        }
        maxTabCount = value;
        if (tabs.Count > maxTabCount) {
          // Trims from the end, keeping the first maxTabCount tabs.
          RemoveTabs(IntRange.FromBeginEnd(maxTabCount, tabs.Count));
        }
      }
    }

    public void ActiveTabMoveToTop() {
      if (activeTabIndex == -1 || activeTabIndex == 0) {
        return;
      }
      var tab = ActiveTab;
      tabs.RemoveAt(activeTabIndex);
      // Assigned directly, so IsActive stays as it is and ActiveTabChanged is not raised; the same
      // tab stays active at its new position.
      activeTabIndex = 0;
      tabs.Insert(0, tab);
    }

    public T ActivateNewTab() {
      var tab = NewTab();
      // When the list is full, one tab is dropped from the end before inserting.
      if (tabs.Count == maxTabCount) {
        RemoveTabs(new IntRange(tabs.Count - 1, 1));
      }
      // Inserting at 0 shifts every existing tab right, so the index is bumped to keep pointing at
      // the same tab until the assignment below deactivates it.
      if (activeTabIndex != -1) {
        ++activeTabIndex;
      }
      tabs.Insert(0, tab);
      ActiveTabIndex = 0;
      return tab;
    }

    public void ActivateNextTab() {
      // With no tabs the index is -1, which equals Count - 1, so nothing happens. With tabs but
      // none active, the index moves to 0.
      if (activeTabIndex == (tabs.Count - 1)) {
        return;
      }
      ActiveTabIndex += 1;
    }

    public void ActivatePrevTab() {
      if (activeTabIndex <= 0) {
        return;
      }
      ActiveTabIndex -= 1;
    }

    void RemoveTabs(IntRange range) {
      // The selection is moved before the tabs are disposed. It goes to tab 0 when the range
      // starts later, to the tab at range.End when the range starts at 0 and tabs follow it, and
      // otherwise to none, as in Dispose.
      if (range.Contains(activeTabIndex)) {
        if (range.Index != 0) {
          ActiveTabIndex = 0;
        } else if (range.End < tabs.Count) {
          ActiveTabIndex = range.End;
        } else {
          ActiveTabIndex = -1;
        }
      }
      for (int i = range.Index; i < range.End; i++) {
        var tab = tabs[i];
        tab.Dispose();
      }
      tabs.RemoveRange(range);
    }
  }
}
