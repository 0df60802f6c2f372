/*
 * Browses the controller's RAPID program structure, listing its tasks and the modules inside a
 * task as ScopeInfo entries. All instances share one static Rapid object, counted by _refCnt: the
 * first constructor creates it and the Dispose that drops the count below 1 releases it. GetTasks
 * reads the task list directly, while GetModules runs a symbol search configured through
 * resetSearchProperties. Errors in each member are passed to ExceptionHelp under the member's
 * name.
 */
using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
  /// <summary>
  /// Summary description for ScopeBrowser.
  /// </summary>
  internal class ScopeBrowser : IDisposable
  {
    #region Member Variables
    /// <summary>
    /// Shared by every instance; _refCnt counts the live instances using it.
    /// </summary>
    static private Rapid _rapid = null;
    static private int _refCnt = 0;
    static private string _systemUrl = null;
    SearchPropertiesLimited _searchProperties;
    #endregion Member Variables
    #region Constructors
    public ScopeBrowser()
    {
      try
      {
        // A new Rapid is created only when no instance holds one, and later instances reuse it.
        // The count is set to 0 before the increment, so the first instance leaves it at 1.
        if(_refCnt < 1)
        {
          _rapid = new Rapid();
          _systemUrl = DclBase.ControllerUrl + "/RAPID";
          _refCnt = 0;
        }
        _refCnt++;
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "ScopeBrowser",ge);
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "ScopeBrowser",e);
      }
    }
    #endregion
    #region IDisposable Members

    public void Dispose()
    {
      try
      {
        // The count is shared, so the Rapid is disposed only when the last remaining instance
        // disposes.
        _refCnt--;
        if(_refCnt < 1)
          _rapid.Dispose();
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "IDisposable.Dispose",e);
      }
    }
    #endregion
    /// <summary>
    /// Gets a collection of the public modules in a task
    /// </summary>
    public ScopeInfoCollection GetModules(ScopeInfo scope)
    {
      ScopeInfoCollection modules = null;
      try
      {
        modules = new ScopeInfoCollection();
        // Only task scopes are searched; any other scope type gets an empty collection.
        if(scope.Type == ScopeInfo.ScopeInfoType.TASK)
        {
          // The shared search settings are reset first so that values from earlier calls do not
          // carry over. The search is then narrowed to module declarations directly under the
          // task, without recursing.
          resetSearchProperties();
          _searchProperties.Types = SymbolType.DECL_MODULE;
          _searchProperties.Recursive = false;
          RobSymbolDynamic[] props = _rapid.SearchSymbolsAndGetProperties(_searchProperties,String.Empty,String.Empty,scope.Url);
          foreach(RobSymbolDynamic prop in props)
          {
            // Each result's type is checked again before it is added as a MODULE scope.
            if(prop.Type == SymbolType.DECL_MODULE)
              modules.Add(new ScopeInfo(prop.Name,prop.Url,ScopeInfo.ScopeInfoType.MODULE));
          }
        }
      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetModules",ge);
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetModules",e);
      }
      return modules;
    }
    /// <summary>
    /// Gets a collection of the tasks in the system
    /// </summary>
    public ScopeInfoCollection GetTasks()
    {
      ScopeInfoCollection tasks = null;
      try
      {
        tasks = new ScopeInfoCollection();
        TaskInfo[] rapidTasks = _rapid.Tasks;
        foreach(TaskInfo task in rapidTasks)
          tasks.Add(new ScopeInfo(task.Name,task.Url.Substring(task.Url.IndexOf("RAPID")),ScopeInfo.ScopeInfoType.TASK));

      }
      catch(GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "GetTasks",ge);
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetTasks",e);
      }
      return tasks;
    }

    #region Helper Functions

    ///<remarks>
    ///The search properties is reset to some default values
    ///</remarks>
    private void resetSearchProperties()
    {
      // The defaults search recursively with every visibility, access and origin included; callers
      // narrow these fields after calling, as GetModules does.
      _searchProperties.Method = SymbolSearchMethod.PATTERN_MATCH;
      _searchProperties.Line = 0;
      _searchProperties.Column = 0;
      _searchProperties.StackFrame = 0;
      _searchProperties.Recursive = true;
      _searchProperties.OnlyUsed = false;
      _searchProperties.AliasEqualToBase = false;
      _searchProperties.EqualInReferenceContext = true;
      _searchProperties.ReadOnly = true;
      _searchProperties.ReadWrite = true;
      _searchProperties.LoopVariable = false;
      _searchProperties.Builtin = true;
      _searchProperties.Installed = true;
      _searchProperties.LocalVisibility = true;
      _searchProperties.GlobalVisibility = true;
      // The OR-combined flags request each symbol's name, builtin flag, URL and scope.
      _searchProperties.Output = SymbolSearchOutput.NAME |
        SymbolSearchOutput.BUILTIN |
        SymbolSearchOutput.URL |
        SymbolSearchOutput.SCOPE;
    }
    #endregion Helper Functions
  }
}
