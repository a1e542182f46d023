/*
 * Holds a connection factory's settings (server address, client id, property table and admin mark)
 * and turns them into connections. A create call first builds a cached list of server addresses
 * under a shared lock, splitting an address that contains '|' into several. It then tries each
 * address in turn and builds a connection whose concrete type follows the factory's runtime type.
 * Of the connections that succeed, it keeps the one the load-balance metric rates best and closes
 * the others. The address, client id, properties and admin mark also pass through custom
 * serialization, and the admin-prefix check runs again on restore.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using TIBCO.EMS;

namespace TIBCO.EMS
{

[Serializable()]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public abstract class CFImpl : ISerializable, ICloneable
{
    /// <summary>
    /// Version number written by GetObjectData and checked by the deserialization constructor.
    /// </summary>
    private const int externalUID = 2;

private Connection _CreateImpl(String urlString,
                               String userName,
                               String password,
                               bool xa)
{
    Connection conn = null;
    // The expiry time is read once and cached in static fields. Once it is positive and has
    // passed, each later creation attempt throws.
    if(!_betaExpireInit)
    {
       _betaExpire = TibemsxBetaCheck.getBetaExpireTimeMillis();
       _betaExpireInit = true;
    }
    if(_betaExpire > 0 &&
       Utilities.GetCurrentTimeInMillis() > _betaExpire)
       throw new EMSException(
                TibemsxBetaCheck.getBetaExpireTimeString());

    // The first matching type test wins, so this order matters for a factory that matches more
    // than one. An XA factory builds a distributed-transaction connection only when xa is set, and
    // a plain Connection otherwise.
    if(this is XAConnectionFactory)
    {
        if(xa)
        {
           conn = new EMSDTCConnection(this, urlString, _clientID, userName, password, _properties);
        }
        else
            conn = new Connection(this, urlString, _clientID, userName, password, _properties);
    }
    else if(this is TopicConnectionFactory)
    {
        conn = new TopicConnection(this, urlString, _clientID, userName, password, _properties);
    }
    else if(this is QueueConnectionFactory)
    {
        conn = new QueueConnection(this, urlString, _clientID, userName, password, _properties);
    }
    else if (this is ConnectionFactory)
    {
        conn = new Connection(this, urlString, _clientID, userName, password, _properties);
    }
    else
    {
        throw new EMSException("Invalid factory");
    }


    return conn;
}
internal Connection _CreateConnection(String userName, String password)
{
	return _CreateConnection(userName, password, false);
}

internal Connection _CreateConnection(String userName, String password, bool xa)
{
	Connection connection = null;

	// The address list is built lazily on the first call and reused by later calls.
	lock (_lock)
	{
		if (_urlStrings == null)
		{
			if (_isLoadBalanced())
			{
				_urlStrings = _ParseUrls(_url);
			}
			else
			{
				_urlStrings = new String[1];
				if (_url == null)
					_urlStrings[0] = "tcp://localhost:7222";   
				else
					_urlStrings[0] = _url;
			}
		}
	}

	// With 'a|b|c', all three addresses are tried. A failure is swallowed unless it is the only
	// address, or the last one with no connection obtained yet. An earlier address's error is
	// therefore dropped if a later address succeeds.
	for (int i = 0; i < _urlStrings.Length; i++)
	{
		String urlString = _urlStrings[i];
		Connection currentConnection = null;
		try
		{
			currentConnection = _CreateImpl(urlString, userName, password, xa);
		} 
		catch (EMSException ex)
		{
			if (_urlStrings.Length == 1
				|| (i+1 == _urlStrings.Length && connection == null))
			{
				// fatal error, cannot continue.
				throw ex;
			}			
		}
		if (currentConnection != null)
		{
			lock (_lock)
			{
				// When the server reports several addresses for this entry, the cached slot is
				// replaced by the connection's Urls so later calls use them, and that value is
				// recorded as the current address.
				if (currentConnection.UrlCount > 1)
				{
					_urlStrings[i] = currentConnection.Urls;
					_currentUrl = _urlStrings[i];
				}
			}
			// The first successful connection is always taken. A later one replaces it only if the
			// metric rates it strictly better, and the losing connection is closed so only one
			// stays open.
			if (_IsBetter(currentConnection, connection) == true)
			{
				if (connection != null)
					connection.Close();
				connection = currentConnection;
			}
			else
			{
				currentConnection.Close();
			}
		}
	}

	return connection;
}

internal String _url = null;
internal Hashtable _properties = null;
internal String _clientID =  null;
internal bool _isAdmin = false;
[NonSerialized]
internal String _currentUrl = null;
[NonSerialized]
internal Object _lock = new Object();
/// <summary>
/// Cached split of _url, filled by the first create call.
/// </summary>
[NonSerialized]
internal String[] _urlStrings = null;
internal String _proxyHost = null;
internal int _proxyPort = 0;
internal String _proxyUsername = null;
internal String _proxyPassword = null;
/// <summary>
/// Static, so shared by every factory in the process.
/// </summary>
internal static long _betaExpire = 0;
internal static bool _betaExpireInit = false;

internal CFImpl()
{
    _url = "tcp://localhost:7222";
	_ProcessAdmin();
}

internal CFImpl(String serverUrl,
                                String clientId,
                                Hashtable properties)
{
    _url = serverUrl;
    _clientID = clientId;
    if(properties != null)
    {
        // clone properties so it won't change
        _properties = new Hashtable(properties);
    }
    if(_url == null)
    {
        _url = "tcp://localhost:7222";
    }
    _ProcessAdmin();
}

protected CFImpl(SerializationInfo info,
                                StreamingContext context)
{
    int externalVer = info.GetInt32("CFImpl_externalUID");
    // Accepted stored versions are 1, 2 and 3, but anything below 2 is then rejected, so the
    // version written below restores.
    if ((externalVer != CFImpl.externalUID) &&
          (externalVer != 1) &&
          (externalVer != 3))
    {
        throw new EMSException("Corrupted input buffer");
    }
    else if(externalVer < CFImpl.externalUID)
    {
        throw new EMSException("Unsupported version");
    }
    _url = info.GetString("CFImpl_url");
    _clientID = info.GetString("CFImpl_clientID");
    _properties = (Hashtable)info.GetValue("CFImpl_properties", typeof(Hashtable));
    _isAdmin = info.GetBoolean("CFImpl_isAdmin");
    _ProcessAdmin();
}

public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
{
    // Writes the current version, which is 2, with the address, client id, properties and admin
    // mark that the reader above restores.
    info.AddValue("CFImpl_externalUID", externalUID);
    info.AddValue("CFImpl_url", _url);
    info.AddValue("CFImpl_clientID", _clientID);
    info.AddValue("CFImpl_properties", _properties);
    info.AddValue("CFImpl_isAdmin", _isAdmin);
}

internal int _getProtocol()
{
    if(_url == null)
        return 1;  
    else if(_url.StartsWith("tcp://"))
        return 1;
    else if(_url.StartsWith("ssl://"))
        return 2;
    else if(_url.StartsWith("http://"))
        return 3;
    else if(_url.StartsWith("https://"))
        return 4;
    else if(_url.StartsWith("tibjmsnaming:"))
        return 10;
    else
        return 1;
}

public virtual Object Clone()
{
 
   // Shallow copy: the clone shares the lock object and cached address list with this factory,
   // but gets its own property table.
   CFImpl cf = (CFImpl) this.MemberwiseClone();
   lock(_lock)
   {
       if(_properties != null)
           cf._properties = new Hashtable(_properties);
   }
   return cf;
}

public String Url
{
    get
    {
        lock(_lock)
        {
            return _url;
        }
    }
}

/// <summary>
/// Returns the server-supplied address list recorded by a create call, or the configured address if
/// none was recorded.
/// </summary>
internal String CurrentUrl
{
    get
    {
        lock(_lock)
        {
            if(_currentUrl != null)
            {
                return _currentUrl;
            }
            return _url;
        }
    }
}

public String ClientID
{
    get
    {
        lock(_lock)
        {
            return _clientID;
        }
    }
}

internal Boolean _IsAdmin
{
    get
    {
        lock(_lock)
        {
            return _isAdmin;
        }
    }
}

public FactoryLoadBalanceMetric Metric
{
    get
    {
        lock(_lock)
	    {
		    // A single address has no balancing, so the result is None whatever the property
		    // holds. With '|' in the address, the default is Connections.
		    if (!_isLoadBalanced())
			    return FactoryLoadBalanceMetric.None;

		    FactoryLoadBalanceMetric lbMetric = FactoryLoadBalanceMetric.Connections;
		    if (_properties != null)
		    {
			    Object prop = _properties["TIBCO.EMS.factory.metric"];
			    if (prop != null)
				    lbMetric = (FactoryLoadBalanceMetric)prop;
		    }

		    return lbMetric;
		}
	}
	set
	{
		// The value is validated before locking. Setting it creates the property table if needed,
		// so the table then also shows in Properties and ToString.
		if (!Tibemsx.CheckLoadBalanceMetric(value))
		{
			throw new EMSException("Invalid metric value");
		}
        lock(_lock)
	    {
            if (_properties == null)
            {
                _properties = new Hashtable();
            }
            _properties["TIBCO.EMS.factory.metric"] = value;
		}
	}
}

public Hashtable Properties
{
    get
    {
        lock(_lock)
	    {
            if(_properties != null)
            {
                // Hands out a shallow copy, so callers cannot add or remove entries in the
                // factory's own table.
                return (Hashtable) _properties.Clone();
            }
            return null;
        }
    }
}

public override String ToString()
{
    String description = "";
    // Any exception while building the text yields an empty string instead.
    try
    {
		if (this is TopicConnectionFactory)
		{
			description += "TopicConnectionFactory";
		}
		else if (this is QueueConnectionFactory)
        {
            description += "QueueConnectionFactory";
        }
        else
        {
            description += "ConnectionFactory";
        }
        description += "[URL=" + _url + ";clientID=" + _clientID;
        if(_properties != null)
        {
            description += ";Properties=" + Utilities.HashtableToString(_properties);
        }
        description += "]";
    }
    catch (System.Exception)
    {
        return "";
    }
	return description;
}

private void _ProcessAdmin()
{
    if(_url.StartsWith("<$admin>:"))
    {
        _isAdmin = true;
        _url = _url.Substring("<$admin>:".Length);
    }
}

private bool _isLoadBalanced()
{
	return _url != null && _url.IndexOf('|') != -1;
}

private bool _IsBetter(Connection candidate, Connection currentPick)
{
	if (currentPick == null)
		return true;
	// A lower positive value wins, so a candidate reporting zero or less never replaces the
	// current pick. With metric None, only the first connection is kept.
	switch (Metric)
	{
		case FactoryLoadBalanceMetric.Connections:
			return (candidate._metric_connections > 0 &&
					candidate._metric_connections < currentPick._metric_connections);
		case FactoryLoadBalanceMetric.ByteRate:
			return (candidate._metric_byte_rate > 0 &&
					candidate._metric_byte_rate < currentPick._metric_byte_rate);
	}
	return false;
}

/// <summary>
/// Splits on '|' and keeps empty pieces, so 'a||b' gives 'a', '' and 'b', and '|a' gives '' and
/// 'a'. A trailing '|' adds no empty entry, because the loop stops once the position reaches the
/// end.
/// </summary>
private static String[] _ParseUrls(String urlString)
{
	ArrayList list = new ArrayList();
	int currPos = 0;
	if (urlString.IndexOf('|') == -1)
	{
		list.Add(urlString);
	}
	else
	{
		while (currPos < urlString.Length)
		{
			int index = urlString.IndexOf('|', currPos);
			String tempUrlString;
			if (index == -1)
				tempUrlString = urlString.Substring(currPos);
			else
				tempUrlString = urlString.Substring(currPos, index-currPos);
			list.Add(tempUrlString);
			if (index == -1)
				break;
			currPos = index + 1;
		}
	}
	String[] urls = new String[list.Count];
	for (int i = 0; i < list.Count; i++)
		urls[i] = (String) list[i];
	return urls;
}

}; // public abstract class CFImpl

}; // namespace TIBCO.EMS
