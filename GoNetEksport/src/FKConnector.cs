namespace GoNetEksport
{
    /// <summary>
    /// Connection to the external bookkeeping system that an exporter hands its records to.
    /// GoNetEksportApp connects it at start, calls OnAfterConnect after a successful Connect,
    /// OnTest in test mode and Disconnect at stop.
    /// </summary>
    public abstract class FKConnector
    {
        public abstract bool Connect();

        public virtual void OnAfterConnect()
        {
        }

        public abstract void Disconnect();

        public virtual void OnTest()
        {
        }
    }
}
