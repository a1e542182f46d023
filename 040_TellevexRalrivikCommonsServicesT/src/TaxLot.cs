/*
 * Models one tax lot bound by XmlSerializer under the XML type name taxLot, with most properties
 * mapped to named child elements. The XmlIgnore properties are computed views: IsOpen from Status,
 * a gain/loss ratio from CostBasisData, and GainLoss picking realized or profit/loss amount by a
 * flag the XML never fills, so code must set it.
 */
using System;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.TLA {

	[XmlType("taxLot")]
	public class TaxLot {

		public TaxLot() {
			// Status starts as Open, so a lot whose XML omits lotStatus reads as open.
			Status = TaxLotStatus.Open;
		}

		[XmlElement("accountNumber")]
		public string Account {
			get;
			set;
		}

		[XmlElement("accountType")]
		public int AccountType {
			get;
			set;
		}

		[XmlElement("acquisitionDate")]
		public DateTime AcquisitionDate {
			get;
			set;
		}

		[XmlElement("lotStatus")]
		public TaxLotStatus Status {
			get;
			set;
		}

		[XmlIgnore]
		public Boolean IsOpen {
			get {
				return this.Status == TaxLotStatus.Open;
			}
		}

		[XmlElement("positionType")]
		public String PositionType {
			get;
			set;
		}

		[XmlElement("lotClosedDate")]
		public DateTime ClosedDate {
			get;
			set;
		}

		[XmlElement("quantity")]
		public double Quantity {
			get;
			set;
		}

		[XmlElement("netRealizedGainLoss")]
		public double NetRealizedGainLoss {
			get;
			set;
		}

		[XmlElement("netUnRealizedGainLoss")]
		public double NetUnRealizedGainLoss {
			get;
			set;
		}

        [XmlIgnore]
        public double NetUnRealizedGainLossPercent {
            get {
                // Yields a fraction, not a percent: -50 unrealized on a 200 basis gives -0.25; a
                // missing or zero basis returns 0 rather than dividing by zero.
                if (CostBasisData == null || CostBasisData.Amount == 0)
                    return 0;
                return (NetUnRealizedGainLoss / CostBasisData.Amount);
            }
        }

		[XmlElement("proceeds")]
		public double Proceeds {
			get;
			set;
		}

		[XmlElement("term")]
		public TaxLotTerm Term {
			get;
			set;
		}

        [XmlIgnore]
        public Boolean IsNetRealizedGainLossSpecified {
            get;
            set;
        }

        [XmlElement("profitLossAmount")]
        public double ProfitLossAmount {
            get;
            set;
        }

        [XmlIgnore]
        public double GainLoss {
            get {
                if (IsNetRealizedGainLossSpecified)
                    return NetRealizedGainLoss;
                return ProfitLossAmount;
            }
        }

        [XmlElement("marketValue")]
        public double MarketValue {
            get;
            set;
        }

        [XmlElement("costBasisData")]
        public CostBasisData CostBasisData {
            get;
            set;
        }
    }
}
