/*
 * Binds the generic multi-status button to TransferStatus, adding only a parameterless
 * constructor.
 */
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Basic.Views;

namespace GARLEZO.Client.Views.UCs
{
    public class TransferStatusBtn : MultiStatusButton<TransferStatus>
    {
        public TransferStatusBtn() : base()
        {
        }
    }
}
