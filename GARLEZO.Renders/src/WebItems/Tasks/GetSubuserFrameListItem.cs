/*
 * Reuses all of GetFrameListItem's behaviour and only points it at the sub-account frame list
 * endpoint.
 */
namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetSubuserFrameListItem : GetFrameListItem
    {
        public GetSubuserFrameListItem()
        {
            Url = "api/v1/quavera/task/renderframe/datatables/subaccount";
        }
    }
}
