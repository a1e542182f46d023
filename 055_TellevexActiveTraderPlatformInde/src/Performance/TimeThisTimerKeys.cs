namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Performance
{
    /// <summary>
    /// The time orders trailing price request.
    /// </summary>
    public class TimeThisOrdersTrailingPriceRequest
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersTrailingPriceRequest"/> class.
        /// </summary>
        public TimeThisOrdersTrailingPriceRequest()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders summary request.
    /// </summary>
    public class TimeThisOrdersSummaryRequest
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersSummaryRequest"/> class.
        /// </summary>
        public TimeThisOrdersSummaryRequest()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders summary response.
    /// </summary>
    public class TimeThisOrdersSummaryResponse
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersSummaryResponse"/> class.
        /// </summary>
        public TimeThisOrdersSummaryResponse()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders summary server time.
    /// </summary>
    public class TimeThisOrdersSummaryServerTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersSummaryServerTime"/> class.
        /// </summary>
        public TimeThisOrdersSummaryServerTime()
        {
        }

        #endregion
    }
    /// <summary>
    /// The time orders summary process xml.
    /// </summary>
    public class TimeThisOrdersSummaryProcessXml
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersSummaryProcessXml"/> class.
        /// </summary>
        public TimeThisOrdersSummaryProcessXml()
        {
        }

        #endregion
    }
    /// <summary>
    /// This type has no members; its name is the only thing that distinguishes it.
    /// </summary>
    public class TimeThisOrdersSummaryProcessXmlLinqQuery
    {
        /// <summary>
        /// There is nothing to initialize, so construction has no side effects.
        /// </summary>
        public TimeThisOrdersSummaryProcessXmlLinqQuery()
        {
        }
    }

    /// <summary>
    /// The time orders details request.
    /// </summary>
    public class TimeThisOrdersDetailsRequest
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersDetailsRequest"/> class.
        /// </summary>
        public TimeThisOrdersDetailsRequest()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders details total time.
    /// </summary>
    public class TimeThisOrdersDetailsTotalTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersDetailsTotalTime"/> class.
        /// </summary>
        public TimeThisOrdersDetailsTotalTime()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders tax lot request.
    /// </summary>
    public class TimeThisOrdersTaxLotRequest
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersTaxLotRequest"/> class.
        /// </summary>
        public TimeThisOrdersTaxLotRequest()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders tax lot total time.
    /// </summary>
    public class TimeThisOrdersTaxLotTotalTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersTaxLotTotalTime"/> class.
        /// </summary>
        public TimeThisOrdersTaxLotTotalTime()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders currency exchange request.
    /// </summary>
    public class TimeThisOrdersCurrencyExchangeRequest
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersCurrencyExchangeRequest"/> class.
        /// </summary>
        public TimeThisOrdersCurrencyExchangeRequest()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time CurrencyExchange total time.
    /// </summary>
    public class TimeThisCurrencyExchangeTotalTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisCurrencyExchangeTotalTime"/> class.
        /// </summary>
        public TimeThisCurrencyExchangeTotalTime()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders currency exchange total time.
    /// </summary>
    public class TimeThisOrdersCurrencyExchangeTotalTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersCurrencyExchangeTotalTime"/> class.
        /// </summary>
        public TimeThisOrdersCurrencyExchangeTotalTime()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders account total time.
    /// </summary>
    public class TimeThisOrdersAccountTotalTime
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersAccountTotalTime"/> class.
        /// </summary>
        public TimeThisOrdersAccountTotalTime()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders view model initialize.
    /// </summary>
    public class TimeThisOrdersViewModelInitialize
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersViewModelInitialize"/> class.
        /// </summary>
        public TimeThisOrdersViewModelInitialize()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders view creation.
    /// </summary>
    public class TimeThisOrdersViewCreation
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersViewCreation"/> class.
        /// </summary>
        public TimeThisOrdersViewCreation()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders load order columns.
    /// </summary>
    public class TimeThisOrdersLoadOrderColumns
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersLoadOrderColumns"/> class.
        /// </summary>
        public TimeThisOrdersLoadOrderColumns()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders waiting for orders response.
    /// </summary>
    public class TimeThisOrdersWaitingForOrdersResponse
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersWaitingForOrdersResponse"/> class.
        /// </summary>
        public TimeThisOrdersWaitingForOrdersResponse()
        {
        }

        #endregion
    }

    /// <summary>
    /// The time orders deserialize orders.
    /// </summary>
    public class TimeThisOrdersDeserializeOrders
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeThisOrdersDeserializeOrders"/> class.
        /// </summary>
        public TimeThisOrdersDeserializeOrders()
        {
        }

        #endregion
    }
}
