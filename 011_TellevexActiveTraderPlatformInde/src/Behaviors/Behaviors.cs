/*
 * Lets XAML attach a behavior by export name through the AttachExportedBehavior attached string
 * property. When the value changes, the old name is resolved to an instance only to learn its
 * type, and every behavior of exactly that type is removed from the object. An instance for the
 * new name is then created and added. TryGetExport does the lookup through ClassFactory; on two
 * composition exceptions it logs the error and returns false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.ComponentModel.Composition;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class Behaviors
    {
        #region Attached Properties

        public static readonly DependencyProperty AttachExportedBehavior;

        static Behaviors()
        {
            // The default empty string means no behavior. Because the change callback runs only
            // when the value differs, assigning the same name again attaches nothing new.
            AttachExportedBehavior = DependencyProperty.RegisterAttached("AttachExportedBehavior", typeof(string), typeof(Behaviors), new PropertyMetadata(string.Empty, OnAttachBehaviorByExportedNameChanged));
        }

        #region Methods

        private static void OnAttachBehaviorByExportedNameChanged(DependencyObject dObject, DependencyPropertyChangedEventArgs e)
        {
            Behavior newBehavior;

            string oldBehaviorName = e.OldValue as string;
            string newBehaviorName = e.NewValue as string;

            //Attempt to Dettach old behavior plans to remove behaviors with same name from object
            if (!string.IsNullOrEmpty(oldBehaviorName))
            {
                Behavior oldBehavior;

                if (TryGetExport(oldBehaviorName, out oldBehavior))
                {
                    var attachedBehaviors = Interaction.GetBehaviors(dObject);
                    // The matches are copied with ToList before removal, because the removal loop
                    // changes the collection being filtered.
                    var matchingBehaviors = attachedBehaviors.Where(x => x.GetType() == oldBehavior.GetType()).ToList();

                    if (matchingBehaviors.Any())
                    {
                        foreach (var matchingBehavior in matchingBehaviors)
                        {
                            Interaction.GetBehaviors(dObject).Remove(matchingBehavior);
                        }
                    }
                }
            }

            //Attempt to attch 
            if (!string.IsNullOrEmpty(newBehaviorName))
            {
                // When this lookup fails, nothing is added, so the object ends with the old
                // behaviors removed and nothing in their place.
                if (TryGetExport(newBehaviorName, out newBehavior))
                {
                    Interaction.GetBehaviors(dObject).Add(newBehavior);
                }
            }
        }

        /// <summary>
        /// Returns false with a null behavior only for CompositionContractMismatchException and
        /// ImportCardinalityMismatchException; any other exception from CreateInstance reaches the
        /// caller. The logger comes from the same factory, and logging is skipped when it is null.
        /// </summary>
        private static bool TryGetExport(string exportName, out Behavior behavior)
        {
            bool result = false;

            try
            {
                //Gets the clas instance, and sets whether its a behavior or not
                behavior = ClassFactory.CreateInstance<Behavior>(exportName);
                result = true;
            }
            catch (CompositionContractMismatchException ex)
            {
                behavior = null;
                //  log error
                ILog logger = ClassFactory.CreateInstance<ILog>();
                if (logger != null)
                {
                    logger.Error(ex);
                }
            }
            catch (ImportCardinalityMismatchException ex)
            {
                behavior = null;
                //  log error
                ILog logger = ClassFactory.CreateInstance<ILog>();
                if (logger != null)
                {
                    logger.Error(ex);
                }
            }
            return result;
        }

        public static string GetAttachExportedBehavior(DependencyObject obj)
        {
            return (string)obj.GetValue(AttachExportedBehavior);
        }

        public static void SetAttachExportedBehavior(DependencyObject obj, string value)
        {
            obj.SetValue(AttachExportedBehavior, value);
        }
        #endregion

        #endregion
    }
}
