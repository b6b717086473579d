/*
 * Callback that receives network data changes as NwEventArgs.
 */
namespace EIPBuilder.NetworkNode
{
    public interface INetwork_Observer
    {
        void NetworkDataChanged( NwEventArgs e );
        
    }

}
