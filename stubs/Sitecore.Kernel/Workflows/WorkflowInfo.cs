// Stand-in for the CMS host's Sitecore.Workflows.WorkflowInfo: the workflow and state an item is in.
namespace Sitecore.Workflows
{
  public class WorkflowInfo
  {
    public WorkflowInfo(string workflowID, string stateID)
    {
      WorkflowID = workflowID;
      StateID = stateID;
    }

    public string WorkflowID { get; }

    public string StateID { get; }
  }
}
