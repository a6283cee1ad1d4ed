namespace De.Lantavo.Client.Common.Controllers
{
    #region Using Directives

    using System;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    #endregion

    /// <summary>
    ///     Implements a list entry controller for PostScript presets.
    /// </summary>
    public class LantavoPsPresetController : LantavoListEntryController<LantavoPsPreset>, ILantavoPsPresetProvider
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LantavoPsPresetController" /> class.
        /// </summary>
        /// <param name="communicationContext">The communication context.</param>
        /// <param name="changesManager">The changes manager.</param>
        /// <param name="connectionController">The connection controller.</param>
        /// <param name="providers">The providers.</param>
        /// <remarks>
        ///     Registers itself for <see cref="ILantavoPsPresetProvider" />
        ///     Works with changes <see cref="LantavoChanges.PsPresets" />.
        /// </remarks>
        /// <exception cref="ArgumentNullException">If either argument is null.</exception>
        public LantavoPsPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetPsPresets()), (context, entries) => context.Execute(service => service.ServiceAddUpdatePsPresets(entries)), LantavoChanges.PsPresets)
        {
            // This check runs only after the base constructor has already run with the other
            // arguments.
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }

            // Registration must happen before FinalizeConstructor, so the provider is set by the
            // time the base class finishes its setup.
            providers.PsPresetProvider = this;
            FinalizeConstructor();
        }

        #endregion

        #region LantavoListEntryController<LantavoPsPreset>

        /// <summary>
        ///     Find a single active list entry matching exactly the property and value of the given <see cref="LantavoPsSetting" />.
        /// </summary>
        /// <param name="setting">An <see cref="LantavoPsSetting" />.</param>
        /// <returns>
        ///     A LantavoPsPreset.
        /// </returns>
        public LantavoPsPreset FindActiveListEntryBySetting(LantavoPsSetting setting)
        {
            // Matches on the setting value. If more than one active preset fits, a trace is
            // written and one match is still returned instead of an exception being thrown.
            return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }
        public LantavoPsPreset FindActiveListEntryBySetting(LantavoUnitaryPsSetting setting)
        {
            // A null setting returns null without searching the list.
            if (setting == null)
            {
                return null;
            }
            // Here the comparison runs from the unitary setting against each preset's setting, the
            // reverse direction of the overload above.
            return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
        }

        #endregion
    }
}
