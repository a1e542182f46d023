/*
 * Turns field values from ActivFinancial real-time responses into quote data for the nested
 * callback class. SetSecurityTypeAndScCode loads a response block's fields into the shared field
 * list validator. It then classifies the quote's security from an entity-type field, and from SC
 * code and FLI fields mapped through the adapter's lookup tables. The GetActivFieldValue overloads
 * and GetActivFieldFractionValue turn a field's typed value into text, double or long. Each of
 * them echoes its result through AppendToLog when the adapter's detail-log flag is set. Other
 * helpers read a tick direction, parse "x:y" split factors, pick the latest of several date
 * strings and resolve exchange codes to names.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	using System.Reflection;

	using ActivFinancial.Middleware.FieldTypes;

	using BusinessObjects;

	using Extensions;

	using ActivFinancial.ContentPlatform.ContentGatewayApi;
	using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
	using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;

	public partial class ActivFinancialAdapter
	{
		#region RealTimeResponsesCallback

		public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
		{
			#region Private Members

			/// <summary>
			/// Returns true only when both the SC code field and the FLI field are present. In that
			/// case the FLI number, SC code and type are all written to the security; otherwise
			/// only the entity-type step may have changed the quote. The type set by that step is
			/// overwritten whenever the mapping step runs, while IsETF stays as it was set.
			/// </summary>
			private bool SetSecurityTypeAndScCode(Quote quote, ResponseBlock responsBlock)
			{
				var scCode = string.Empty;
				var entityType = string.Empty;
				FliDetails fliDetails;
				var scCode3 = string.Empty;
				var fliNo = string.Empty;
				// Must run before any IsFieldPresent or GetField call, because the validator is
				// shared by the callback and holds the field list of whichever block was loaded
				// last.
				_fieldListValidator.Initialize(responsBlock.FieldData);

				if (_fieldListValidator.IsFieldPresent(398))
				{
					FieldListValidator.Field field = _fieldListValidator.GetField(398);

					// Only a field with status 0 is read, and its value is cast to UInt, so this
					// relies on field 398 arriving in that type. Entity types other than the four
					// listed leave the security unchanged.
					if (field != null && field.FieldStatus == 0)
					{
						var entityValue = ((UInt)field.FieldType).Value;

						switch ((Consts.EntityTypeEnum)entityValue)
						{
							case Consts.EntityTypeEnum.ENTITY_TYPE_ETF:
							case Consts.EntityTypeEnum.ENTITY_TYPE_PARTIAL_UNIT_TRUST:
							case Consts.EntityTypeEnum.ENTITY_TYPE_UNIT_TRUST:
								quote.Security.Type = SecurityType.Equity;
								quote.Security.IsETF = true;
								break;

							case Consts.EntityTypeEnum.ENTITY_TYPE_EQUITY:
								quote.Security.Type = SecurityType.Equity;
								break;
						}
					}
				}

				if (_fieldListValidator.IsFieldPresent(FID_FPS_SC_CODE) &&
					_fieldListValidator.IsFieldPresent(FID_FPS_FLI))
				{
					FieldListValidator.Field field = _fieldListValidator.GetField(FID_FPS_SC_CODE);
					// Upper-cased and trimmed so it matches the literal codes below and the keys
					// of the SC code map; for example " mfa" becomes "MFA".
					scCode3 = GetActivFieldValue(field).ToUpper().Trim();

					field = _fieldListValidator.GetField(FID_FPS_FLI);
					fliNo = GetActivFieldValue(field);

					if (string.IsNullOrEmpty(fliNo) == false)
					{
						if (string.IsNullOrEmpty(scCode3) == false)
						{
							// For these four SC codes an FLI of "15" is looked up as "12" instead.
							// That rewritten number is also the one stored on the security.
							if ("MF.".Equals(scCode3) || "MFA".Equals(scCode3) || "MFY".Equals(scCode3) ||
								"MFI".Equals(scCode3))
							{
								if ("15".Equals(fliNo))
								{
									fliNo = "12";
								}
							}
						}

						// The FLI lookup comes first. If it yields null, the error is logged and
						// scCode stays empty, which lets the SC code lookup below act as the
						// fallback.
						fliDetails = _afAdapter._fliNumToSCCodeMap[fliNo];

						if (fliDetails != null)
						{
							scCode = fliDetails.SCCode;
							entityType = fliDetails.EntityType;
						}
						else
						{
							_afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Flidetails mappings not found for fli {0} in FLI-SCCode-Mapping xml", fliNo));
						}
					}

					// Reached when the FLI was empty or its mapping gave no SC code. If this
					// lookup also fails, entityType stays empty and the security type falls to the
					// default case of the mapping switch.
					if ((string.IsNullOrEmpty(scCode)) && (string.IsNullOrEmpty(scCode3) == false))
					{
						fliDetails = _afAdapter._SCCode3ToSCCodeMap[scCode3];

						if (fliDetails != null)
						{
							scCode = fliDetails.SCCode;
							entityType = fliDetails.EntityType;
						}
						else
						{
							_afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Sccode mapping not found for scCode3 {0} in FLI-SCCode-Mapping xml", scCode3));
						}
					}

					quote.Security.FliNumber = fliNo;
					quote.Security.SCCode = scCode;
					// An empty entityType maps to ContractTypeJumbo, so a quote whose codes match
					// no mapping still gets a type.
					quote.Security.Type = GetSecurityTypeFromMapEntityType(entityType);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Translates the entity-type name from the mapping data into a SecurityType by exact,
			/// case-sensitive string match. Any name not listed, including an empty or null one,
			/// returns ContractTypeJumbo.
			/// </summary>
			private SecurityType GetSecurityTypeFromMapEntityType(string entityType)
			{
				switch (entityType)
				{
					case "ENTITY_TYPE_EQUITY":
						return SecurityType.Equity;

					case "ENTITY_TYPE_INTERNATIONAL_EQUITY":
						return SecurityType.IntlEquity;

					case "ENTITY_TYPE_INDEX":
						return SecurityType.Index;

					case "ENTITY_TYPE_MUTUAL_FUND":
						return SecurityType.MutualFund;

					case "ENTITY_TYPE_EQUITY_OPTION":
						return SecurityType.Option;

					case "ENTITY_TYPE_FOREX":
						return SecurityType.Forex;

					case "ENTITY_TYPE_BOND":
						return SecurityType.Bond;

					case "ENTITY_TYPE_MARKET_ADVANCER_STATS":
						return SecurityType.AdvancedDeclinedEquity;

					case "ENTITY_TYPE_MARKET_TOP_TEN":
						return SecurityType.TopVolume;

					case "ENTITY_TYPE_MARKET_VOLUME_STATS":
						return SecurityType.ContractTypeMini;

					case "ENTITY_TYPE_MARKET_ISSUE_STATS":
						return SecurityType.ContractTypeMiniAdjustment;

					case "ENTITY_TYPE_FUTURE":
						return SecurityType.ContractTypeMiniSpinoff;

					case "ENTITY_TYPE_MONEY_MARKET_FUND":
						return SecurityType.ContractTypeMiniMerger;

					case "ENTITY_TYPE_ANNUITY":
						return SecurityType.ContractTypeMiniPercentage;

					default:
						return SecurityType.ContractTypeJumbo;
				}
			}

			/// <summary>
			/// Returns the field value as string.
			/// </summary>
			private string GetActivFieldValue(FieldListValidator.Field field)
			{
				// An empty string is returned when the field has no typed value or its type
				// matches none of the cases below; logging is skipped when there is no value.
				var retVal = string.Empty;

				if (field.FieldType != null)
				{
					switch (field.FieldType.Type)
					{
						case FieldTypeEnum.STRING:
							var txt = ((TextString)field.FieldType);
							retVal = txt.ToString();
							break;

						case FieldTypeEnum.StringBinary:
							var binString = (BinaryString)field.FieldType;
							retVal = binString.ToString();
							break;

						case FieldTypeEnum.StringText:
							var txtStr = (TextArray)field.FieldType;
							retVal = txtStr.ToString();
							break;

						case FieldTypeEnum.RATIONAL:
							var r = (Rational)field.FieldType;
							// Rational types are rendered with the invariant culture, so 12.5
							// reads "12.5" even where the desktop culture uses a decimal comma.
							retVal = r.Double.ToString(CultureInfo.InvariantCulture);
							break;

						case FieldTypeEnum.TRATIONAL:
							var tr = (TRational)field.FieldType;
							retVal = tr.Value.Double.ToString(CultureInfo.InvariantCulture);
							break;

						case FieldTypeEnum.UINT:
							var uInt = (UInt)field.FieldType;
							retVal = uInt.Value.ToString();
							break;

						case FieldTypeEnum.Date:
							var d = (ActivFinancial.Middleware.FieldTypes.Date)field.FieldType;
							var dt = new DateTime(d.Year, d.Month, d.Day);
							// Date text uses DateFormat with the current culture, since no culture
							// is passed.
							retVal = dt.ToString(DateFormat);
							break;

						case FieldTypeEnum.Time:
							var fieldTime = (Time)field.FieldType;
							// Time fields carry no date, so today's local date is attached. The
							// result uses the desktop culture's default pattern, which is why
							// GetLatestDate falls back to that culture when parsing.
							var now = DateTime.Now;
							var dTime = new DateTime(now.Year, now.Month, now.Day, fieldTime.Hour, fieldTime.Minute, fieldTime.Second, fieldTime.Millisecond);
							retVal = dTime.ToString();
							break;
					}

					if (_afAdapter._isDetailLog)
					{
						AppendToLog(field.FieldId, retVal);
					}
				}

				return retVal;
			}

			/// <summary>
			/// Returns the numeric field value as double.
			/// </summary>
			private void GetActivFieldValue(FieldListValidator.Field field, out double fieldValue)
			{
				// Stays 0 when the field has no value or a non-numeric type such as a string.
				fieldValue = 0;

				if (field.FieldType != null)
				{
					switch (field.FieldType.Type)
					{
						case FieldTypeEnum.RATIONAL:
							var r = (Rational)field.FieldType;
							fieldValue = r.Double;
							break;

						case FieldTypeEnum.TRATIONAL:
							var tr = (TRational)field.FieldType;
							fieldValue = tr.Value.Double;
							break;

						case FieldTypeEnum.UINT:
							var uInt = (UInt)field.FieldType;
							fieldValue = uInt.Value;
							break;
					}

					if (_afAdapter._isDetailLog)
					{
						AppendToLog(field.FieldId, fieldValue.ToString());
					}
				}
			}

			/// <summary>
			/// Returns the numeric field value as long.
			/// </summary>
			private void GetActivFieldValue(FieldListValidator.Field field, out long fieldValue)
			{
				fieldValue = 0;

				if (field.FieldType != null)
				{
					switch (field.FieldType.Type)
					{
						case FieldTypeEnum.UINT:
							var uintType = (UInt)field.FieldType;
							fieldValue = uintType.Value;
							break;

						case FieldTypeEnum.RATIONAL:
							var r = (Rational)field.FieldType;
							// The cast truncates toward zero, so a rational of 12.7 yields 12 and
							// -3.9 yields -3.
							fieldValue = (long)r.Double;
							break;

						case FieldTypeEnum.TRATIONAL:
							var tr = (TRational)field.FieldType;
							fieldValue = (long)tr.Value.Double;
							break;
					}

					if (_afAdapter._isDetailLog)
					{
						AppendToLog(field.FieldId, fieldValue.ToString());
					}
				}
			}

			/// <summary>
			/// Returns the field value in its fractional string form.
			/// </summary>
			private string GetActivFieldFractionValue(FieldListValidator.Field field)
			{
				// Unlike GetActivFieldValue, rationals are turned into text by the field type's
				// own ToString rather than through their double value. Unsigned ints give their
				// decimal digits.
				string retVal = string.Empty;

				if (field.FieldType != null)
				{
					switch (field.FieldType.Type)
					{
						case FieldTypeEnum.RATIONAL:
							var r = (Rational)field.FieldType;
							retVal = r.ToString();
							break;

						case FieldTypeEnum.TRATIONAL:
							var tr = (TRational)field.FieldType;
							retVal = tr.Value.ToString();
							break;

						case FieldTypeEnum.UINT:
							var uintType = (UInt)field.FieldType;
							retVal = uintType.Value.ToString();
							break;
					}

					if (_afAdapter._isDetailLog)
					{
						AppendToLog(field.FieldId, retVal.ToString());
					}
				}
				return retVal;
			}

			/// <summary>
			/// Gets the uptick/downtick value from the TRational
			/// D - Downtick, U- UpTick and no value if NoTick
			/// </summary>
			private string GetActivTickValue(FieldListValidator.Field field)
			{
				// Tick stays NoTick when the field has no value or is not a TRational; in that
				// case null, not an empty string, is returned and logged. A tick other than up or
				// down yields an empty string.
				var tick = Tick.NoTick;
				string retVal = null;

				if (field.FieldType != null && field.FieldType is TRational)
				{
					tick = ((TRational)field.FieldType).Tick;
				}

				if (Tick.NoTick != tick)
				{
					switch (tick)
					{
						case Tick.UpTick:
							retVal = "U";
							break;

						case Tick.DownTick:
							retVal = "D";
							break;

						default:
							retVal = "";
							break;
					}
				}

				// Unlike the other readers, this logs even when the field carries no value.
				if (_afAdapter._isDetailLog)
				{
					AppendToLog(field.FieldId, retVal);
				}

				return retVal;
			}

			/// <summary>
			/// Gets the numeric value of "x:y" string
			/// </summary>
			private double GetSplitFactor(string splitFactor)
			{
				// Returns 0 for blank input, text without a colon, more than one colon, or a part
				// that does not parse. For example, "3:2" gives 3 / 2 = 1.5. A denominator of 0
				// follows double division and gives infinity or NaN rather than an exception.
				double retVal = 0.0;
				if (string.IsNullOrWhiteSpace(splitFactor) == false)
				{
					if (splitFactor.Contains(":"))
					{
						double numerator, denominator;
						var splitArray = splitFactor.Split(':');
						if (splitArray.Length == 2)
						{
							if (double.TryParse(splitArray[0], out numerator) && double.TryParse(splitArray[1], out denominator))
							{
								retVal = numerator / denominator;
							}
						}
					}
				}
				return retVal;
			}

			/// <summary>
			/// Gets the latest of the given dates
			/// </summary>
			/// <param name="date1">string format example "1/13/2015" (Culture InvariantCulture)</param>
			/// <param name="date2">string format example "1/9/2015" (Culture InvariantCulture)</param>
			private DateTime GetLatestDate(string date1, string date2)
			{
				// default(DateTime), 1 January of year 1, is returned when either string fails to
				// parse in both cultures.
				var latestDate = new DateTime();
				DateTime dt1, dt2;
				// Parsing uses the invariant culture, so "1/9/2015" is 9 January whatever the
				// desktop's regional settings are. A time field's text, written in the desktop's
				// culture, falls back to that culture.
				if ((DateTime.TryParse(date1, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt1) || DateTime.TryParse(date1, out dt1)) &&
				    (DateTime.TryParse(date2, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt2) || DateTime.TryParse(date2, out dt2)))
				{
					// When the dates are equal the second is returned. For example, "1/13/2015"
					// and "1/9/2015" give 13 January 2015.
					if (DateTime.Compare(dt1, dt2) > 0)
					{
						latestDate = dt1;
					}
					else
					{
						latestDate = dt2;
					}
				}
				return latestDate;
			}

			/// <summary>
			/// Gets the latest of the given dates
			/// </summary>
			/// <param name="date1">string format example "1/13/2015" (Culture InvariantCulture)</param>
			/// <param name="date2">string format example "1/9/2015" (Culture InvariantCulture)</param>
			/// <param name="date3">string format example "1/9/2015" (Culture InvariantCulture)</param>
			private DateTime GetLatestDate(string date1, string date2, string date3)
			{
				// The winner of the first pair is written back out with DateFormat and the
				// invariant culture so it can go through the same two-string comparison. If that
				// pair failed, year 1 is compared and any parseable date3 wins.
				var latestDate = GetLatestDate(date1, date2);
				return GetLatestDate(latestDate.ToString(DateFormat, CultureInfo.InvariantCulture), date3);
			}

			/// <summary>
			/// Gets the latest of the given dates
			/// </summary>
			/// <param name="date1">string format example "1/13/2015" (Culture InvariantCulture)</param>
			/// <param name="date2">string format example "1/9/2015" (Culture InvariantCulture)</param>
			/// <param name="date3">string format example "1/9/2015" (Culture InvariantCulture)</param>
			/// <param name="date4">string format example "1/9/2015" (Culture InvariantCulture)</param>
			private DateTime GetLatestDate(string date1, string date2, string date3, string date4)
			{
				// Folds the fourth date into the three-date result the same way.
				var latestDate = GetLatestDate(date1, date2, date3);
				return GetLatestDate(latestDate.ToString(DateFormat, CultureInfo.InvariantCulture), date4);
			}

			/// <summary>
			/// Gets the exchange name for the input exchange code
			/// </summary>
			private string GetExchangeName(string exchangeCode)
			{
				ExchangeDetails exchDetails;
				// "N/A" is returned for a blank code or for one missing from the exchange map.
				var exchangeName = "N/A";
				if (string.IsNullOrWhiteSpace(exchangeCode) == false)
				{
					if (_afAdapter._exchangeDetailsMap.TryGetValue(exchangeCode, out exchDetails))
					{
						exchangeName = exchDetails.ExchangeName;
					}
				}
				return exchangeName;
			}

			private string GetFPSExchangeName(string exchangeCode)
			{
				var retVal = "N/A";
				if (string.IsNullOrWhiteSpace(exchangeCode) == false)
				{
					// Scans every exchange entry for one whose FMD code equals the input and takes
					// the first. Unlike the keyed lookup in GetExchangeName, the cost grows with
					// the number of exchanges.
					var exchDetails = _afAdapter._exchangeDetailsMap.Values.ToList().Where(exchDetail => exchDetail.FMDCode.Equals(exchangeCode)).FirstOrDefault();
					if (exchDetails != null)
					{
						retVal = exchDetails.ExchangeName;
					}
				}
				return retVal;
			}
			#endregion
		}
		#endregion
	}
}
