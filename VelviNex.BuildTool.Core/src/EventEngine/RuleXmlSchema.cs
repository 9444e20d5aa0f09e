using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.EventEngine
{
    /// <summary>
    /// Defines the properties of an XML event rule file.
    /// </summary>
    public abstract class RuleXmlSchema
    {
        #region - Fields -

        /// <summary>
        /// Identifies a rule applicable to all companies.
        /// </summary>
        protected const string IndependantCompanyCode = "_Independant";
        /// <summary>
        /// Masks the Criteria and Trace bits of the Flags variable.
        /// </summary>
        protected static readonly BitVector32.Section FlagsMask = BitVector32.CreateSection(short.MaxValue);
        /// <summary>
        /// Masks the Trace level bits of the Flags variable.
        /// </summary>
        protected static readonly BitVector32.Section TraceMask = BitVector32.CreateSection(3, FlagsMask);
        /// <summary>
        /// Masks the Insert bits of the Flags variable.
        /// </summary>
        protected static readonly int InsertMask = BitVector32.CreateMask();
        /// <summary>
        /// Masks the Update bits of the Flags variable.
        /// </summary>
        protected static readonly int UpdateMask = BitVector32.CreateMask(InsertMask);
        /// <summary>
        /// Masks the Delete bits of the Flags variable.
        /// </summary>
        protected static readonly int DeleteMask = BitVector32.CreateMask(UpdateMask);
        /// <summary>
        /// Dummy mask.
        /// </summary>
        protected static readonly int Dummy1 = BitVector32.CreateMask(DeleteMask);
        /// <summary>
        /// Additional dummy mask.
        /// </summary>
        protected static readonly int Dummy2 = BitVector32.CreateMask(Dummy1);
        /// <summary>
        /// Masks the Credit bits of the Flags variable.
        /// </summary>
        protected static readonly int CreditMask = BitVector32.CreateMask(Dummy2);
        /// <summary>
        /// Masks the Debit bits of the Flags variable.
        /// </summary>
        protected static readonly int DebitMask = BitVector32.CreateMask(CreditMask);

        #endregion

        #region - XML Schema -

        /// <summary>
        /// Gets or sets a value indicating whether the rule is Enabled.
        /// </summary>
        [XmlIgnore]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Enabled"/> property.
        /// </summary>
        [XmlElement("Enabled")]
        public string EnabledAsString
        {
            // XmlConvert writes "true" or "false"; reading goes through the To<bool> conversion,
            // so the accepted input forms are decided there.
            get => XmlConvert.ToString(Enabled);
            set => Enabled = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets the name of the file containing the rule source code.
        /// </summary>
        [XmlElement("File")]
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the name of the event rule as it will appear is the application.
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule is listed in the menu.
        /// </summary>
        [XmlIgnore]
        public bool OnMenu { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="OnMenu"/> property.
        /// </summary>
        [XmlElement("OnMenu")]
        public string OnMenuAsString
        {
            get => XmlConvert.ToString(OnMenu);
            set => OnMenu = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets the rule type.
        /// </summary>
        [XmlElement("RuleType")]
        public int RuleType { get; set; }

        /// <summary>
        /// Gets or sets the name of the role under which the rule will be executed.
        /// </summary>
        [XmlElement("RunRole")]
        public string RunRole { get; set; }

        /// <summary>
        /// Gets or sets the rule parameters.
        /// </summary>
        [XmlArrayItem("RuntimeParam")]
        public RuntimeParameterSchema[] RuntimeParams { get; set; }

        /// <summary>
        /// Gets or sets the debugging trace level.
        /// </summary>
        [XmlElement("TraceLevel")]
        public int TraceLevel { get; set; }

        #region - Event Fields -

        /// <summary>
        /// Gets a value indicating whether this object is an event rule object.
        /// </summary>
        [XmlIgnore]
        public abstract bool IsEventRule { get; }

        /// <summary>
        /// Gets or sets a value indicating the type of object from which the event will be triggered.
        /// </summary>
        [XmlElement("ObjectType")]
        public int ObjectType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule will be triggered if the right side of the affected
        /// statements' credit become nonzero.
        /// </summary>
        [XmlIgnore]
        public bool CreditFlag { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="CreditFlag"/> property.
        /// </summary>
        [XmlElement("CreditFlag")]
        public string CreditFlagAsString
        {
            get => XmlConvert.ToString(CreditFlag);
            set => CreditFlag = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule will be triggered if the left side of the affected
        /// statements' debit become nonzero.
        /// </summary>
        [XmlIgnore]
        public bool DebitFlag { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="DebitFlag"/> property.
        /// </summary>
        [XmlElement("DebitFlag")]
        public string DebitFlagAsString
        {
            get => XmlConvert.ToString(DebitFlag);
            set => DebitFlag = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be triggered when a debit or credit is deleted.
        /// </summary>
        [XmlIgnore]
        public bool DeleteEvent { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="DeleteEvent"/> property.
        /// </summary>
        [XmlElement("DeleteEvent")]
        public string DeleteEventAsString
        {
            get => XmlConvert.ToString(DeleteEvent);
            set => DeleteEvent = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be triggered when a debit or credit is inserted.
        /// </summary>
        [XmlIgnore]
        public bool InsertEvent { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="InsertEvent"/> property.
        /// </summary>
        [XmlElement("InsertEvent")]
        public string InsertEventAsString
        {
            get => XmlConvert.ToString(InsertEvent);
            set => InsertEvent = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be triggered when the value of a debit or credit is changed.
        /// </summary>
        [XmlIgnore]
        public bool UpdateEvent { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="UpdateEvent"/> property.
        /// </summary>
        [XmlElement("UpdateEvent")]
        public string UpdateEventAsString
        {
            get => XmlConvert.ToString(UpdateEvent);
            set => UpdateEvent = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets the criteria used to validate the event.
        /// </summary>
        [XmlElement("ScriptCriteria")]
        public string ScriptCriteria { get; set; }

        /// <summary>
        /// Gets or sets the accounting criteria that must be met for the event to trigger the rule.
        /// </summary>
        [XmlElement("SqlCriteria")]
        public string SqlCriteria { get; set; }

        /// <summary>
        /// Gets or sets the earliest time the rule may be executed.
        /// </summary>
        [XmlIgnore]
        public DateTime RunAt { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="RunAt"/> property.
        /// </summary>
        [XmlElement("RunAt")]
        public string RunAtAsString
        {
            // Local mode writes the time with the machine's current UTC offset, so a file written
            // on one machine and read on another may carry that offset.
            get => XmlConvert.ToString(RunAt, XmlDateTimeSerializationMode.Local);
            set => RunAt = value.To<DateTime>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Mondays.
        /// </summary>
        [XmlIgnore]
        public bool Monday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Monday"/> property.
        /// </summary>
        [XmlElement("Monday")]
        public string MondayAsString
        {
            get => XmlConvert.ToString(Monday);
            set => Monday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Tuesdays.
        /// </summary>
        [XmlIgnore]
        public bool Tuesday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Tuesday"/> property.
        /// </summary>
        [XmlElement("Tuesday")]
        public string TuesdayAsString
        {
            get => XmlConvert.ToString(Tuesday);
            set => Tuesday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Wednesdays.
        /// </summary>
        [XmlIgnore]
        public bool Wednesday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Wednesday"/> property.
        /// </summary>
        [XmlElement("Wednesday")]
        public string WednesdayAsString
        {
            get => XmlConvert.ToString(Wednesday);
            set => Wednesday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Thursdays.
        /// </summary>
        [XmlIgnore]
        public bool Thursday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Thursday"/> property.
        /// </summary>
        [XmlElement("Thursday")]
        public string ThursdayAsString
        {
            get => XmlConvert.ToString(Thursday);
            set => Thursday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Fridays.
        /// </summary>
        [XmlIgnore]
        public bool Friday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Friday"/> property.
        /// </summary>
        [XmlElement("Friday")]
        public string FridayAsString
        {
            get => XmlConvert.ToString(Friday);
            set => Friday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Saturdays.
        /// </summary>
        [XmlIgnore]
        public bool Saturday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Saturday"/> property.
        /// </summary>
        [XmlElement("Saturday")]
        public string SaturdayAsString
        {
            get => XmlConvert.ToString(Saturday);
            set => Saturday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be executed on Sundays.
        /// </summary>
        [XmlIgnore]
        public bool Sunday { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="Sunday"/> property.
        /// </summary>
        [XmlElement("Sunday")]
        public string SundayAsString
        {
            get => XmlConvert.ToString(Sunday);
            set => Sunday = value.To<bool>();
        }

        /// <summary>
        /// Gets or sets the number of 'repeat unit' must pass before the next execution time.
        /// </summary>
        /// <remarks>
        /// If zero, the rule will only execute once within the range specified by <see cref="EarliestTime"/>
        /// and <see cref="LatestTime"/>.
        /// </remarks>
        [XmlElement("RepeatEvery")]
        public int RepeatEvery { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the numeric value representing the <see cref="RepeatEvery"/> unit type.
        /// </summary>
        [XmlElement("RepeatUnit")]
        public int RepeatUnit { get; set; }

        /// <summary>
        /// Gets or sets a date with the earliest time the rule may be executed on any day of any week.
        /// </summary>
        [XmlIgnore]
        public DateTime EarliestTime { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="EarliestTime"/> property.
        /// </summary>
        [XmlElement("EarliestTime")]
        public string EarliestTimeAsString
        {
            // Only the time of day of this value survives Validate, so the date part written here
            // has no effect on the schedule.
            get => XmlConvert.ToString(EarliestTime, XmlDateTimeSerializationMode.Local);
            set => EarliestTime = value.To<DateTime>();
        }

        /// <summary>
        /// Gets or sets a date with the latest time the rule may be executed on any day of any week.
        /// </summary>
        [XmlIgnore]
        public DateTime LatestTime { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="LatestTime"/> property.
        /// </summary>
        [XmlElement("LatestTime")]
        public string LatestTimeAsString
        {
            // As with EarliestTime, Validate keeps only the time of day of this value.
            get => XmlConvert.ToString(LatestTime, XmlDateTimeSerializationMode.Local);
            set => LatestTime = value.To<DateTime>();
        }

        /// <summary>
        /// Gets or sets the event rules that form the rule set.
        /// </summary>
        [XmlElement("Rule")]
        public string[] Rules { get; set; }

        /// <summary>
        /// Gets a value indicating whether the rule is a rule set.
        /// </summary>
        [XmlIgnore]
        public abstract bool IsRuleSet { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule is a rule set.
        /// </summary>
        [XmlIgnore]
        [XmlElement("SetRule")]
        public bool SetRule { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the <see cref="SetRule"/> property.
        /// </summary>
        [XmlElement("SetRule")]
        public string SetRuleAsString
        {
            // SetRule is written to the SET_RULE column, while the RULE_SET column comes from
            // IsRuleSet. The two are stored separately and need not agree.
            get => XmlConvert.ToString(SetRule);
            set => SetRule = value.To<bool>();
        }

        #endregion

        #endregion

        #region - Runtime Schema -

        /// <summary>
        /// Gets the rule script with a UTF-16 plain text representation.
        /// </summary>
        [XmlIgnore]
        public string PlainRuleText { get; private set; }

        /// <summary>
        /// Gets the rule script with an encrypted UCS string representation.
        /// </summary>
        [XmlIgnore]
        public string EncryptedRuleText { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the script file referenced by <see cref="File"/> is encrypted.
        /// </summary>
        [XmlIgnore]
        public bool IsFileEncrypted { get; set; } = true;

        #endregion

        #region - Constructors -

        /// <summary>
        /// Initialises a new instance of the <see cref="RuleXmlSchema"/> class.
        /// </summary>
        protected RuleXmlSchema()
        {
        }

        #endregion

        #region - Instance Methods -

        /// <summary>
        /// Validates the instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">One or more properties are invalid.</exception>
        public void Validate()
        {
            // A name is always required because SaveAsync locates the existing M_RULE row by NAME
            // plus company.
            if (string.IsNullOrEmpty(Name))
                throw new InvalidOperationException("The rule name is missing.");
            // Only event rules need an object type, and a value of 0 is rejected as unspecified.
            if (IsEventRule)
            {
                if (ObjectType == 0)
                    throw new InvalidOperationException("Object type must be specified for an event rule.");
            }
            else
                SqlCriteria = null;
            // A rule set may omit its script file because its behaviour comes from its member
            // rules. Every other rule must name a file.
            if (!IsRuleSet && string.IsNullOrEmpty(File))
                throw new InvalidOperationException("Script file is not specified.");
            // Only the time of day matters for the daily window, so both bounds are moved onto
            // today's date. For example, an EarliestTime of 1 Jan 08:30 becomes today at 08:30.
            var today = DateTime.Today;
            EarliestTime = today.Add(EarliestTime.TimeOfDay);
            // DateTime.Today is read again, so if the call spans midnight the two bounds can fall
            // on different dates.
            today = DateTime.Today;
            LatestTime = today.Add(LatestTime.TimeOfDay);
        }

        /// <summary>
        /// Reads the rule script file and stores its contents to <see cref="PlainRuleText"/> and
        /// <see cref="EncryptedRuleText"/> as required.
        /// </summary>
        /// <param name="context">The current build context.</param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that may be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation.
        /// </returns>
        public async Task LoadAsync(BuildContext context, CancellationToken cancellationToken = default)
        {
            // Loading is skipped once encrypted text exists, so calling this again does not
            // re-read the file.
            if (!string.IsNullOrEmpty(EncryptedRuleText))
                return;
            // With no File, both text properties stay null and SaveAsync then clears any stored
            // rule text.
            if (!string.IsNullOrEmpty(File))
            {
                // The path is resolved through the build context before reading. The file is read
                // as text with encoding detection left to ReadAllTextAsync.
                var scriptText = await System.IO.File.ReadAllTextAsync(await context.ResolveFilePathAsync(File, true, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
                // IsFileEncrypted defaults to true, so a plain script file must set it to false
                // explicitly. Otherwise its contents are treated as ciphertext and passed to
                // DecryptRuleText.
                if (IsFileEncrypted)
                {
                    // Both forms are always populated. The encrypted form is what gets written to
                    // D_RULETEXT.
                    EncryptedRuleText = scriptText;
                    PlainRuleText = RuleEncryption.DecryptRuleText(scriptText);
                }
                else
                {
                    PlainRuleText = scriptText;
                    EncryptedRuleText = RuleEncryption.EncryptRuleText(scriptText);
                }
            }
        }

        /// <summary>
        /// Saves the event rule configuration to a database.
        /// </summary>
        /// <param name="context">The current build context.</param>
        /// <param name="databaseName">The name of the database.</param>
        /// <param name="companyCode">The company code.</param>
        /// <param name="asCompanyIndependant">
        /// <see langword="true"/> to specify <see cref="IndependantCompanyCode"/> as the company code;
        /// otherwise, <see langword="false"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that may be used to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation.
        /// </returns>
        public virtual async Task SaveAsync(
            BuildContext context,
            string databaseName,
            string companyCode,
            bool asCompanyIndependant,
            CancellationToken cancellationToken = default)
        {
            // The flags word packs Insert=1, Update=2, Delete=4 and Credit=32, Debit=64 into the
            // low 15 bits, with two unused bits (8 and 16) in between. The trace level sits in the
            // two bits above those. For example, Insert + Update + Credit with TraceLevel 2 gives
            // 1+2+32 = 35 in the low section plus 2<<15 = 65536, so FLAGS = 65571.
            var flags = new BitVector32(0);
            flags[DeleteMask] = DeleteEvent;
            flags[InsertMask] = InsertEvent;
            flags[UpdateMask] = UpdateEvent;
            // Credit and Debit are mutually exclusive in the stored word. If both flags are set,
            // or neither, both bits stay clear, which stores the same value as neither side being
            // selected.
            flags[CreditMask] = CreditFlag && !DebitFlag;
            flags[DebitMask] = DebitFlag && !CreditFlag;
            // The TraceMask section holds at most 3 and BitVector32 masks the value it is given. A
            // TraceLevel of 5 is therefore stored as 1, and negative levels are also reduced to
            // their low two bits.
            var flagsAndTrace = new BitVector32
            {
                [FlagsMask] = flags.Data,
                [TraceMask] = TraceLevel
            };
            // Event rules are always saved without a company code, so they match only rows whose
            // COMPANYCODE is NULL. Company-independent rules use the reserved code. Any other rule
            // falls back to the caller's company when none is given.
            if (IsEventRule)
                companyCode = string.Empty;
            else if (asCompanyIndependant)
                companyCode = IndependantCompanyCode;
            else if (string.IsNullOrEmpty(companyCode))
                companyCode = context.Credentials.CompanyCode;
            // A scheduled task always needs a company to run under, so an empty rule company code
            // (an event rule) falls back to the credentials' company for the schedule row only.
            var scheduleCompanyCode = string.IsNullOrEmpty(companyCode) ? context.Credentials.CompanyCode : companyCode;
            // The lookup for the company-independent code also accepts NULL rows. This lets an
            // existing rule stored without a company be found and updated rather than duplicated.
            // The same clause is reused below to resolve rule-set members by name.
            var companyWhereClause = string.IsNullOrEmpty(companyCode)
                ? "[COMPANYCODE] IS NULL"
                : string.Equals(companyCode, IndependantCompanyCode, StringComparison.OrdinalIgnoreCase)
                    ? $"([COMPANYCODE] IS NULL OR [COMPANYCODE]={companyCode.QuoteSqlValue()})"
                    : $"[COMPANYCODE]={companyCode.QuoteSqlValue()}";
            var sql = new StringBuilder();
            // Rules are identified by name within the company scope. When several rows match,
            // RecordExistsAsync decides which ID is returned, and only that row is updated.
            var (recordExists, ruleId) = await context.Database.RecordExistsAsync<int>(
                "M_RULE",
                $"[NAME]={Name.QuoteSqlValue()} AND {companyWhereClause}",
                "[ID]",
                databaseName,
                null,
                cancellationToken);
            // Both branches leave ruleId holding the M_RULE ID that every child table below is
            // keyed on. The update path keeps the existing ID so that child rows can be reused in
            // place.
            if (recordExists)
            {
                sql.Append("UPDATE [M_RULE] SET ")
                    .Append("[ENABLED]=").Append(Enabled ? 1 : 0)
                    .Append(",[FLAGS]=").Append(flagsAndTrace.Data)
                    .Append(",[SET_RULE]=").Append(SetRule ? 1 : 0)
                    .Append(",[ROLE_RUN]=").Append(RunRole.QuoteSqlValue(true))
                    .Append(",[RUNTIME_PARAMS]=").Append(RuntimeParams is { Length: > 0 } ? 1 : 0)
                    .Append(",[EVENT_RULE]=").Append(IsEventRule ? 1 : 0)
                    .Append(",[OBJECT_TYPE]=").Append(ObjectType)
                    .Append(",[RULE_TYPE]=").Append(RuleType)
                    .Append(",[RULE_SET]=").Append(IsRuleSet ? 1 : 0)
                    .Append(",[COMPANYCODE]=").Append(companyCode.QuoteSqlValue(true))
                    .Append(",[ON_MENU]=").Append(OnMenu ? 1 : 0)
                    .Append(" WHERE [ID]=").Append(ruleId).Append(';');
                await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
                sql.Clear();
            }
            else
            {
                // OUTPUT inserted.[ID] returns the identity of the new rule as the scalar result.
                // Child rows written later depend on it.
                ruleId = await context.Database.ExecuteScalarAsync<int>(
                    sql.Append("INSERT INTO [M_RULE]([NAME],[ENABLED],[FLAGS],[SET_RULE],[ROLE_RUN],[RUNTIME_PARAMS],[EVENT_RULE],[OBJECT_TYPE],[RULE_TYPE],[RULE_SET],[COMPANYCODE],[ON_MENU])")
                        .Append(" OUTPUT inserted.[ID] VALUES(")
                        .Append(Name.QuoteSqlValue()).Append(',')
                        .Append(Enabled ? 1 : 0).Append(',')
                        .Append(flagsAndTrace.Data).Append(',')
                        .Append(SetRule ? 1 : 0).Append(',')
                        .Append(RunRole.QuoteSqlValue(true)).Append(',')
                        .Append(RuntimeParams is { Length: > 0 } ? 1 : 0).Append(',')
                        .Append(IsEventRule ? 1 : 0).Append(',')
                        .Append(ObjectType).Append(',')
                        .Append(RuleType).Append(',')
                        .Append(IsRuleSet ? 1 : 0).Append(',')
                        .Append(companyCode.QuoteSqlValue(true)).Append(',')
                        .Append(OnMenu ? 1 : 0)
                        .Append(");").ToString(),
                    databaseName,
                    null,
                    cancellationToken);
                sql.Clear();
            }
            // Rule text is stored in chunks of at most 4000 characters. Existing chunk rows are
            // reused in the order the reader returns them, extra chunks are inserted, and leftover
            // rows are deleted. For example, 9500 characters over three existing rows update those
            // three; over five existing rows they update three and delete two. All statements are
            // sent as one batch.
            if (!string.IsNullOrEmpty(EncryptedRuleText))
            {
                await using var reader = await context.Database.ExecuteReaderAsync(
                    $"SELECT [ID] FROM [D_RULETEXT] WHERE [RULE_ID]={ruleId};",
                    databaseName,
                    null,
                    cancellationToken);
                // TEXT_ORDER starts at 1 because of the pre-increment, so chunks are numbered
                // 1..n.
                var order = 0;
                // The separator argument is passed to SplitLength alongside the 4000 length, so
                // chunk boundaries are decided there and not here.
                foreach (var part in EncryptedRuleText.SplitLength(4000, "\u001F\u001E"))
                {
                    if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        sql.Append("UPDATE [D_RULETEXT] SET [TEXT_ORDER]=").Append(++order).Append(",[UPDATED]=GETDATE(),[RULE_TEXT]=").Append(part.QuoteSqlValue()).Append(" WHERE [ID]=").Append(reader[0]).Append(';');
                    else
                        sql.Append("INSERT INTO [D_RULETEXT]([RULE_ID],[TEXT_ORDER],[UPDATED],[RULE_TEXT]) VALUES(").Append(ruleId).Append(',').Append(++order).Append(",GETDATE()").Append(',').Append(part.QuoteSqlValue()).Append(");");
                }
                // Rows still unread after every chunk has been placed belong to an older, longer
                // script and are removed.
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    sql.Append("DELETE FROM [D_RULETEXT] WHERE [ID]=").Append(reader[0]).Append(';');
                await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
                sql.Clear();
            }
            else
                await context.Database.ExecuteAsync($"DELETE FROM [D_RULETEXT] WHERE [RULE_ID]={ruleId};", databaseName, null, cancellationToken);
            // Parameters follow the same reuse-update, insert-extra, delete-leftover pattern as
            // the rule text. PARAM_ORDER comes from each parameter's own Order value, not from its
            // position in the array.
            if (RuntimeParams is { Length: >0 })
            {
                await using var reader = await context.Database.ExecuteReaderAsync(
                    $"SELECT [ID] FROM [D_RULE_PARAMS] WHERE [RULE_ID]={ruleId};",
                    databaseName,
                    null,
                    cancellationToken);
                foreach (var parameter in RuntimeParams)
                {
                    if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        sql.Append("UPDATE [D_RULE_PARAMS] SET")
                            .Append(" [VARIABLE_NAME]=").Append(parameter.VariableName.QuoteSqlValue(true))
                            .Append(",[PROMPT]=").Append(parameter.Prompt.QuoteSqlValue(true))
                            .Append(",[DATA_TYPE]=").Append(parameter.DataType)
                            .Append(",[DESCRIPTION]=").Append(parameter.Description.QuoteSqlValue(true))
                            .Append(",[DEFAULT_VALUE]=").Append(parameter.DefaultValue.QuoteSqlValue(true))
                            .Append(",[EXTRA]=").Append(parameter.Extra.QuoteSqlValue(true))
                            .Append(",[PARAM_ORDER]=").Append(parameter.Order)
                            .Append(" WHERE [ID]=").Append(reader[0]).Append(';');
                    else
                        sql.Append("INSERT INTO [D_RULE_PARAMS]([RULE_ID],[VARIABLE_NAME],[PROMPT],[DATA_TYPE],[DESCRIPTION],[DEFAULT_VALUE],[EXTRA],[PARAM_ORDER]) VALUES(")
                            .Append(ruleId)
                            .Append(',').Append(parameter.VariableName.QuoteSqlValue(true))
                            .Append(',').Append(parameter.Prompt.QuoteSqlValue(true))
                            .Append(',').Append(parameter.DataType)
                            .Append(',').Append(parameter.Description.QuoteSqlValue(true))
                            .Append(',').Append(parameter.DefaultValue.QuoteSqlValue(true))
                            .Append(',').Append(parameter.Extra.QuoteSqlValue(true))
                            .Append(',').Append(parameter.Order)
                            .Append(");");
                }
                // Rows left over from a previous save that had more parameters are deleted.
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    sql.Append("DELETE FROM [D_RULE_PARAMS] WHERE [ID]=").Append(reader[0]).Append(';');
                await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
                sql.Clear();
            }
            else
                await context.Database.ExecuteAsync($"DELETE FROM [D_RULE_PARAMS] WHERE [RULE_ID]={ruleId};", databaseName, null, cancellationToken);
            // Validate clears SqlCriteria for non-event rules, so saving a scheduled rule always
            // removes any criteria row. TRANSACTIONTYPE is always written as 0.
            if (string.IsNullOrEmpty(SqlCriteria))
                sql.Append("DELETE FROM [M_EVENTCRITERIA] WHERE [RULE_ID]=").Append(ruleId).Append(';');
            else
            {
                // Only one criteria row per rule is maintained. When one exists, that row is
                // updated in place.
                var (ruleCriteriaExists, criteriaId) = await context.Database.RecordExistsAsync<int>(
                    "M_EVENTCRITERIA",
                    $"[RULE_ID]={ruleId}",
                    "[ID]",
                    databaseName,
                    null,
                    cancellationToken);
                if (ruleCriteriaExists)
                    sql.Append("UPDATE [M_EVENTCRITERIA] SET")
                        .Append(" [CRITERIA]=").Append(SqlCriteria.QuoteSqlValue())
                        .Append(",[TRANSACTIONTYPE]=0")
                        .Append(" WHERE [ID]=").Append(criteriaId).Append(';');
                else
                    sql.Append("INSERT INTO [M_EVENTCRITERIA]([RULE_ID],[CRITERIA],[TRANSACTIONTYPE]) VALUES(")
                        .Append(ruleId)
                        .Append(',').Append(SqlCriteria.QuoteSqlValue())
                        .Append(',').Append(0)
                        .Append(");");
            }
            // This runs for both branches above, executing either the delete or the criteria
            // upsert.
            await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
            sql.Clear();
            // Rule-set members are resolved by name within the same company scope as the set
            // itself. An INSERT ... SELECT whose name matches no rule adds no row. RULE_ORDER is
            // zero-based, unlike TEXT_ORDER.
            if (Rules is { Length: > 0 })
            {
                await using var reader = await context.Database.ExecuteReaderAsync(
                    $"SELECT [ID] FROM [L_RULESET] WHERE [RULESET_ID]={ruleId};",
                    databaseName,
                    null,
                    cancellationToken);
                for (var order = 0; order < Rules.Length; order++)
                {
                    if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        sql.Append("UPDATE [L_RULESET] SET")
                            .Append(" [RULE_ID]=(SELECT [ID] FROM [M_RULE] WHERE [NAME]=").Append(Rules[order].QuoteSqlValue())
                                .Append(" AND ").Append(companyWhereClause).Append(')')
                            .Append(",[RULE_ORDER]=").Append(order)
                            .Append(" WHERE [ID]=").Append(reader[0]).Append(';');
                    else
                        sql.Append("INSERT INTO [L_RULESET]([RULESET_ID],[RULE_ID],[RULE_ORDER]) ")
                            .Append("SELECT ").Append(ruleId).Append(",[ID],").Append(order)
                            .Append(" FROM [M_RULE] WHERE [NAME]=").Append(Rules[order].QuoteSqlValue())
                            .Append(" AND ").Append(companyWhereClause)
                            .Append(';');
                }
                // Membership rows beyond the current member count are removed, so shrinking a rule
                // set leaves no stale links.
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                    sql.Append("DELETE FROM [L_RULESET] WHERE [ID]=").Append(reader[0]).Append(';');
                await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
                sql.Clear();
            }
            else
                await context.Database.ExecuteAsync($"DELETE FROM [L_RULESET] WHERE [RULESET_ID]={ruleId};", databaseName, null, cancellationToken);
            // RunAt left at DateTime.MinValue means the rule has no schedule. In that case any
            // existing task and its D_EVENT rows are removed instead of being written.
            if (RunAt != DateTime.MinValue)
            {
                // Save the scheduled task
                var (taskExists, taskId) = await context.Database.RecordExistsAsync<int>(
                    "M_SCHEDULED_TASK",
                    $"[RULE_ID]={ruleId}",
                    "[ID]",
                    databaseName,
                    null,
                    cancellationToken);
                if (taskExists)
                {
                    // PARAMETERS is always reset to an empty string, so schedule-level parameters
                    // stored earlier are overwritten on every save.
                    sql.Append("UPDATE [M_SCHEDULED_TASK] SET")
                        .Append(" [RUN_AT]=").Append(RunAt.QuoteSqlValue(true, true, false))
                        .Append(",[REPEAT]=").Append(RepeatEvery)
                        .Append(",[REPEAT_UNIT]=").Append(RepeatUnit)
                        .Append(",[MONDAY]=").Append(Monday ? 1 : 0)
                        .Append(",[TUESDAY]=").Append(Tuesday ? 1 : 0)
                        .Append(",[WEDNESDAY]=").Append(Wednesday ? 1 : 0)
                        .Append(",[THURSDAY]=").Append(Thursday ? 1 : 0)
                        .Append(",[FRIDAY]=").Append(Friday ? 1 : 0)
                        .Append(",[SATURDAY]=").Append(Saturday ? 1 : 0)
                        .Append(",[SUNDAY]=").Append(Sunday ? 1 : 0)
                        .Append(",[EARLIEST_TIME]=").Append(EarliestTime.QuoteSqlValue(true, true, false))
                        .Append(",[LATEST_TIME]=").Append(LatestTime.QuoteSqlValue(true, true, false))
                        .Append(",[PARAMETERS]=").Append(string.Empty.QuoteSqlValue(true))
                        .Append(",[COMPANYCODE]=").Append(scheduleCompanyCode.QuoteSqlValue(true))
                        .Append(" WHERE [ID]=").Append(taskId).Append(';');
                    await context.Database.ExecuteAsync(sql.ToString(), databaseName, null, cancellationToken);
                    sql.Clear();
                }
                else
                {
                    // The new task ID is needed by the disabled-rule cleanup just below.
                    taskId = await context.Database.ExecuteScalarAsync<int>(
                        sql.Append("INSERT INTO [M_SCHEDULED_TASK]([RULE_ID],[RUN_AT],[REPEAT],[REPEAT_UNIT],[MONDAY],[TUESDAY],[WEDNESDAY],[THURSDAY],[FRIDAY],[SATURDAY],[SUNDAY],[EARLIEST_TIME],[LATEST_TIME],[PARAMETERS],[COMPANYCODE])")
                            .Append(" OUTPUT inserted.[ID] VALUES(")
                            .Append(ruleId)
                            .Append(',').Append(RunAt.QuoteSqlValue(true, true, false))
                            .Append(',').Append(RepeatEvery)
                            .Append(',').Append(RepeatUnit)
                            .Append(',').Append(Monday ? 1 : 0)
                            .Append(',').Append(Tuesday ? 1 : 0)
                            .Append(',').Append(Wednesday ? 1 : 0)
                            .Append(',').Append(Thursday ? 1 : 0)
                            .Append(',').Append(Friday ? 1 : 0)
                            .Append(',').Append(Saturday ? 1 : 0)
                            .Append(',').Append(Sunday ? 1 : 0)
                            .Append(',').Append(EarliestTime.QuoteSqlValue(true, true, false))
                            .Append(',').Append(LatestTime.QuoteSqlValue(true, true, false))
                            .Append(',').Append(string.Empty.QuoteSqlValue(true))
                            .Append(',').Append(scheduleCompanyCode.QuoteSqlValue(true))
                            .Append(");").ToString(),
                        databaseName,
                        null,
                        cancellationToken);
                    sql.Clear();
                }
                // Disabling a scheduled rule removes the D_EVENT rows recorded with object type 10
                // against this task's ID. The task row itself is kept.
                if (!Enabled)
                    await context.Database.ExecuteAsync($"DELETE FROM [D_EVENT] WHERE [OBJECT_TYPE]=10 AND [ROW_ID]={taskId};", databaseName, null, cancellationToken);
            }
            else
            {
                // Remove scheduled task and event
                var (taskExists, taskId) = await context.Database.RecordExistsAsync<int>(
                    "M_SCHEDULED_TASK",
                    $"[RULE_ID]={ruleId}",
                    "[ID]",
                    databaseName,
                    null,
                    cancellationToken);
                if (taskExists)
                {
                    // The task row is deleted first. Its D_EVENT rows, keyed by the same task ID,
                    // are then deleted so that none remain referencing a removed task.
                    await context.Database.ExecuteAsync($"DELETE FROM [M_SCHEDULED_TASK] WHERE [ID]={taskId};", databaseName, null, cancellationToken);
                    await context.Database.ExecuteAsync($"DELETE FROM [D_EVENT] WHERE [OBJECT_TYPE]=10 AND [ROW_ID]={taskId};", databaseName, null, cancellationToken);
                }
            }
        }
        #endregion
    }
}
