using System;
using System.Collections.Generic;
using AboutPlugin;

namespace AboutContainer
{
    public delegate void StartQueryWithPackageEventHandler(object sender, IAboutPluginPackage package);

    public delegate void ChangeActiveSearchViewerEventHandler(object sender, PluginModuleSetting setting);

    /// <summary>
    /// A search box that a container loads for an application: it builds the query and asks the
    /// container to run it (and to move to the next or previous result).
    /// </summary>
    public interface IAboutContainerSearchBox
    {
        void Load(object parent, IAboutPlugin app, PluginModule pluginModule);
        event EventHandler StartQuery;
        event EventHandler StartQueryNext;
        event EventHandler StartQueryPrev;
        void SetQueryMoveState(bool visible);
        string Query { get; }
        Dictionary<string, object> Parameters { get; }
    }

    /// <summary>
    /// A search box that can search a set of libraries of a package and offers several search
    /// viewers to choose from.
    /// </summary>
    public interface IAboutContainerSearchBoxExtended
    {
        event StartQueryWithPackageEventHandler StartQueryWithPackage;
        List<PluginModuleSetting> SearchViewerList { get; set; }
        PluginModule ActiveViewerModule { get; set; }
        event ChangeActiveSearchViewerEventHandler ChangeActiveSearchViewerEvent;
    }
}
