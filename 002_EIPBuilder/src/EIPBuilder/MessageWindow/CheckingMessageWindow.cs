/*
 * Observer pair for checking messages: the subject keeps registered observers and passes each
 * double-clicked CheckingMessage on to them.
 */
namespace EIPBuilder.MessageWindow
{
    public interface ICheckingMsg_Observer
    {
        void CheckingMessageDoubleClick( CheckingMessage message );
    }

   public interface ICheckingMsg_Subject
   {
        void RegisterObserver( ICheckingMsg_Observer o );
        void RemoveObserver( ICheckingMsg_Observer o );
        void NotifyObservers_MessageDoubleClick( CheckingMessage message );
    
   }

            
}
