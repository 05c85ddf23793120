/*
 * A shell component that answers IEmbeddedWorkspaceProductContextProvider with the fixed DotCover
 * product context on every read. It also declares IHideImplementation over
 * FakeEmbeddedWorkspaceProductContextProvider.
 */
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface.Embedded;
using JetBrains.dotCover.Workspace.Contract;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  [ShellComponent]
  internal class EmbeddedWorkspaceProductContextProvider : IHideImplementation<FakeEmbeddedWorkspaceProductContextProvider>,
                                                           IEmbeddedWorkspaceProductContextProvider
  {
    public WorkspaceProductContext ProductContext => WorkspaceProductContext.DotCover;
  }
}
