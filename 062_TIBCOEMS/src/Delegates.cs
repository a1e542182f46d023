namespace TIBCO.EMS
{
    //--------------------------------------
    /// <summary>
    /// Delegate template for asynchronous message handler dispatching.
    /// </summary>
    public delegate void EMSMessageHandler(object sender, EMSMessageEventArgs args);

    //--------------------------------------
    /// <summary>
    /// Delegate template for asynchronous exception handler dispatching.
    /// </summary>
    public delegate void EMSExceptionHandler(object sender, EMSExceptionEventArgs args);
    
    //--------------------------------------
    /// <summary>
    /// Delegate template for verifying that the host name is an acceptable match with the server's authentication scheme.
    /// </summary>
    public delegate bool EMSSSLHostNameVerifier(object sender, EMSSSLHostNameVerifierArgs args);

    //--------------------------------------
    /// <summary>
    /// Delegate template for asynchronous multicast exception handler dispatching.
    /// </summary>
    public delegate void EMSMulticastExceptionHandler(object sender, EMSMulticastExceptionEventArgs args);

	/// <summary>
	/// Enumerations for passing metric type.
	/// </summary>
	public enum FactoryLoadBalanceMetric
	{
		/// <summary>
		/// None is 0, the value an unset field of this enum type holds by default.
		/// </summary>
		None = 0,
		/// <summary>
		/// Values are explicit, so each name keeps its number even if members are reordered.
		/// </summary>
		Connections = 1,
		ByteRate = 2
	}
}
