/*
 * Subject that registers network observers and broadcasts data changes to them.
 */
namespace EIPBuilder.NetworkNode
{
    interface INetwork_Subjectcs
    {
        void RegisterObserver( INetwork_Observer o );
        void RemoveObserver( INetwork_Observer o );
        void NotifyObservers_DataChange( NwEventArgs e );


    }


}
