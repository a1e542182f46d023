/*
 * Describes a quote field and adds fields to an observable collection without repeating a template
 * ID, optionally just before or after a field already there. QuoteFieldOrder names the relative
 * field and the side. Both add methods skip fields whose DataTemplateID is present and ask
 * FindInsertIndex for a position. They append when it gives -1 or the end of the collection.
 * QuoteFieldCategories groups the LiveVol template IDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [System.Runtime.Serialization.DataContractAttribute()]
    [System.Runtime.Serialization.KnownType(typeof(QuoteDataTemplateType))]
    public class QuoteField : ObservableObject, ILiquidQuoteOrderedItem
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public QuoteDataTemplateType DataTemplateID { get; set; }

        /// <summary>
        /// DisplayName, Position and IsFixed have no DataMember attribute, so serializing keeps
        /// only DataTemplateID and IsVisible.
        /// </summary>
        public string DisplayName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsVisible
        {
            get { return this._isVisible; }
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                this._isVisible = value;
                this.RaisePropertyChanged("IsVisible");
            }
        }
        public int Position { get; set; }
        public bool IsFixed { get; set; }

        private bool _isVisible;
    }

    public class QuoteFieldOrder
    {
        public enum FieldOrder
        {
            BeforeRelativeField = 1,
            AfterRelativeField = 2
        }

        private FieldOrder _RelativeOrder;
        private QuoteDataTemplateType _RelativeDataTemplateID = QuoteDataTemplateType.Unmapped;

        public QuoteFieldOrder(
            QuoteDataTemplateType relTemplateID,
            FieldOrder relOrder)
        {
            // Only Unmapped may come with a zero side. A side other than 1 or 2 still passes and
            // acts as before, since FindInsertIndex adds one only for AfterRelativeField.
            if (relTemplateID != QuoteDataTemplateType.Unmapped && relOrder == 0)
                throw new ArgumentException("Field Order needs to be specified if a template ID is specified.", "relOrder");

            _RelativeDataTemplateID = relTemplateID;
            _RelativeOrder = relOrder;
        }

        public QuoteDataTemplateType RelativeDataTemplateID
        {
            get { return _RelativeDataTemplateID; }
        }

        public FieldOrder RelativeOrder
        {
            get { return _RelativeOrder; }
        }

        public static QuoteFieldOrder Unspecified
        {
            // Builds a new order on each call; Unmapped with a zero side is the one pairing the
            // constructor accepts without a real side.
            get { return new QuoteFieldOrder(QuoteDataTemplateType.Unmapped, (FieldOrder)0); }
        }

        public static void AddIfMissing(ObservableCollection<QuoteField> collection, QuoteField field)
        {
            AddIfMissing(collection, field, QuoteFieldOrder.Unspecified);
        }

        public static void AddIfMissing(ObservableCollection<QuoteField> collection, QuoteField field, QuoteFieldOrder order)
        {
            // Matches by template ID only; if it is found, the given field is dropped and the
            // existing entry stays put.
            foreach (QuoteField fld in collection)
            {
                if (fld.DataTemplateID == field.DataTemplateID)
                    return;
            }

            int index = FindInsertIndex(collection, order.RelativeDataTemplateID, order.RelativeOrder);

            // A position at the end, such as after the last of five fields giving 5, becomes an
            // append.
            if (index >= collection.Count)
                index = -1;

            if (index == -1)
                collection.Add(field);
            else
                collection.Insert(index, field);
        }

        public static void AddManyIfMissing(ObservableCollection<QuoteField> collection, IList<QuoteField> fields, QuoteFieldOrder order)
        {
            List<QuoteField> fieldList = new List<QuoteField>();

            // Candidates are checked only against the collection, not against each other, so two
            // new fields with one template ID are both added.
            foreach (var field in fields)
            {
                bool contains = false;

                foreach (QuoteField fld in collection)
                {
                    if (fld.DataTemplateID == field.DataTemplateID)
                    {
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                    fieldList.Add(field);
            }

            if (fieldList.Count == 0)
                return;

            int index = FindInsertIndex(collection, order.RelativeDataTemplateID, order.RelativeOrder);

            if (index >= collection.Count)
                index = -1;

            if (index == -1)
            {
                foreach (QuoteField fld in fieldList)
                    collection.Add(fld);
            }
            else
            {
                // Incrementing keeps the batch in order: with the relative field at 2 and before,
                // A goes to 2, B to 3, and the relative field moves to 4.
                foreach (QuoteField fld in fieldList)
                    collection.Insert(index++, fld);
            }
        }

        /// <summary>
        /// Gives the index of the first field with the relative ID, or one past it for
        /// AfterRelativeField, and -1 when none matches. Example: a match at 3 gives 4 for after
        /// and 3 for before.
        /// </summary>
        private static int FindInsertIndex(
            ObservableCollection<QuoteField> collection,
            QuoteDataTemplateType relativeFieldTemplate,
            FieldOrder relativeOrder)
        {
            int index = -1;

            // IDs whose integer value is negative are never searched, so they give -1 and the
            // field is appended.
            if ((int)relativeFieldTemplate > -1)
            {
                for (int ii = 0; ii < collection.Count; ii++)
                {
                    if (collection[ii].DataTemplateID == relativeFieldTemplate)
                    {
                        index = (relativeOrder == FieldOrder.AfterRelativeField) ? ii + 1 : ii;
                        break;
                    }
                }
            }

            return index;
        }
    }

    public static class QuoteFieldCategories
    {
        public static readonly QuoteDataTemplateType[] LiveVolFieldIDs = new QuoteDataTemplateType[]
        {
            QuoteDataTemplateType.IV30,
            QuoteDataTemplateType.IV60,
            QuoteDataTemplateType.IV90,
            QuoteDataTemplateType.HV10,
            QuoteDataTemplateType.HV20,
            QuoteDataTemplateType.HV30,
            QuoteDataTemplateType.HV60
        };
    }
}
