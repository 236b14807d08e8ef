/*
 * Compiles the user's C# source folders into an in-memory assembly and loads the enabled library
 * assemblies. It then scans all of them by reflection for metric, channel and event-set creators
 * and for attributed function methods, and fills lookup tables that are rebuilt on every Reload.
 * Alongside these it keeps user-defined math descriptions (a function name plus parameter objects)
 * keyed by name. On request it turns either source into wrapped Metric, Channel or EventSet
 * objects and seeds the matching ADM property sets. Those property sets are subscribed, so user
 * edits flow back into the description parameters, while boolean guards stop the manager's own
 * writes from echoing back. Save/Load and Export/Import persist only the descriptions; the
 * compiled tables come from rescanning.
 */
namespace DordaVio.Toolbox.AdvancedMath
{
  #region Using Directives

  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Windows.Forms;

  using DordaVio;
  using DordaVio.DataAnalysis;

  #endregion Using Directives

  /// <summary>
  /// <para>The AdvancedMathManager is a singleton.</para>
  /// <para>Use AdvancedMathManager.GetSingleInstance() to get the singleton.</para>
  /// <para>Use AdvancedMathManager.DisposeSingleInstance() to destroy the singleton.</para>
  /// <para>Before a singleton can be destroyed, it _must_ be created by calling GetSingleInstance().</para>
  /// </summary>
  internal sealed class AdvancedMathManager : IDisposable
  {
    #region Singleton Management

    /// <summary>
    /// The one shared instance; null until the first GetSingleInstance call and again after
    /// DisposeSingleInstance.
    /// </summary>
    private static AdvancedMathManager s_singleton;

    /// <summary>
    /// Creating the instance runs the constructor, so the first call hooks assembly resolution and
    /// copies the data directory into the shadow directory, which is file I/O. The lookup tables
    /// stay empty until Reload or Load runs.
    /// </summary>
    public static AdvancedMathManager GetSingleInstance()
    {
      if (null == s_singleton)
      {
        s_singleton = new AdvancedMathManager();
      }

      return s_singleton;
    }

    /// <summary>
    /// Clearing the field after Dispose means a later GetSingleInstance builds a fresh manager with
    /// empty tables and descriptions. When no instance exists the call does nothing.
    /// </summary>
    public static void DisposeSingleInstance()
    {
      if (null != s_singleton)
      {
        s_singleton.Dispose();
        s_singleton = null;
      }
    }

    #endregion Singleton Management

    #region Construction/Destruction

    /// <summary>
    /// Private, so instances come only from GetSingleInstance. The constructor subscribes to two
    /// events, caches the property display names used as keys by every SetXProperty call and change
    /// handler, and prepares the shadow directory.
    /// </summary>
    private AdvancedMathManager()
    {
      // While this handler is attached, a failed assembly load anywhere in the AppDomain is
      // retried by matching the simple name against assemblies that are already loaded (see
      // AppDomainResolveType).
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AppDomainResolveType);
      // A change to the configured folders only raises AdvancedMathPropertiesChanged; it does not
      // trigger a recompile.
      m_settingsHelper.AdvancedMathFoldersChanged += new EventHandler(AdvancedMathFoldersChanged);

      // Cache property names
      // Channels
      this.m_channelPropertyAutoscalePropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Autoscale);
      this.m_channelPropertyDecimalPlacesPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DecimalPlaces);
      this.m_channelPropertyDisplayMaximumPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMaximum);
      this.m_channelPropertyDisplayMinimumPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayMinimum);
      this.m_channelPropertyUseDefaultColorPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UseDefaultColor);
      this.m_channelPropertyColorPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Color);
      this.m_channelPropertyUnitPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);
      this.m_channelPropertyUserUnitPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnits);
      this.m_channelPropertyTagNamePropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.TagName);
      this.m_channelPropertyQuantityPropertyDisplayName = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Quantity);

      // Metrics
      this.m_metricPropertyQuantityDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Quantity);
      this.m_metricPropertyTagNameDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.TagName);
      this.m_metricPropertyUnitDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
      this.m_metricPropertyUserUnitDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnits);
      this.m_metricPropertyDecimalPlacesDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
      this.m_metricPropertyColorDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color);
      this.m_metricPropertyUseDefaultColorDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseDefaultColor);
      this.m_metricPropertyDisplayMaximumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMaximum);
      this.m_metricPropertyDisplayMinimumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMinimum);
      this.m_metricPropertyAutoscaleDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Autoscale);
      this.m_metricPropertyUseValidRangesDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseValidRanges);
      this.m_metricPropertyValidValueMaximumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMaximum);
      this.m_metricPropertyValidValueMinimumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMinimum);
      this.m_metricPropertyValueColorMaximumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMaximum);
      this.m_metricPropertyValueColorMinimumDisplayName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValueColorMinimum);

      // Events
      this.m_eventSetPropertyTagNameDisplayName = EventPropertyFactory.GetStandardPropertyDisplayName(StandardEventProperty.TagName);
      this.m_eventSetPropertyPriorityDisplayName = EventPropertyFactory.GetStandardPropertyDisplayName(StandardEventProperty.Priority);
      this.m_eventSetPropertyColorDisplayName = EventPropertyFactory.GetStandardPropertyDisplayName(StandardEventProperty.Color);

      // Runs last in construction. It does not use the cached names, so its position only matters
      // in that any I/O exception it lets through aborts construction after the subscriptions
      // above were made.
      UpdateShadowLibraryFile();
    }

    /// <summary>
    /// Disposal detaches the manager from every property set it has subscribed to and empties the
    /// three tracking lists. The finalizer call is suppressed as in the usual dispose pattern.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposing flag is false only on a finalizer path, and that path has nothing to release.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        UnSubscribeChannelProperties();
      }
    }

    #endregion Construction/Destruction

    /// <summary>
    /// Makes sure the data directory exists, empties the shadow directory file by file, then copies
    /// each top-level file of the data directory into it. FindAdvancedMath later loads libraries
    /// from their ShadowSource paths. Every per-file failure is ignored, so one locked file never
    /// stops the rest of the clean or the copy.
    /// </summary>
    private void UpdateShadowLibraryFile()
    {
      if (!Directory.Exists(ApplicationDataLocation.ApplicationDataDirectory))
      {
        Directory.CreateDirectory(ApplicationDataLocation.ApplicationDataDirectory);
      }

      // Clean out the shadow directory
      if (Directory.Exists(ApplicationDataLocation.ApplicationShadowDirectory))
      {
        // Only files directly in the shadow directory are removed; subdirectories are left as they
        // are.
        var shadowFiles = Directory.GetFiles(ApplicationDataLocation.ApplicationShadowDirectory);
        foreach (var file in shadowFiles)
        {
          // File.Delete refuses read-only files, so the attributes are reset to Normal before each
          // delete.
          File.SetAttributes(file, FileAttributes.Normal);
          // A file that cannot be deleted stays in place. The copy step below overwrites it when
          // the copy succeeds.
          try
          {
            File.Delete(file);
          }
          catch (DirectoryNotFoundException) { } // thrown if the directory does not exist, ignore hopefully the next time it will work
          catch (IOException) { } // thrown if the file is in use, ignore this file, hopefully the next time it will work
          catch (UnauthorizedAccessException) { }
        }
      }
      else
      {
        // On the first run the directory is only created, because there is nothing to clean.
        Directory.CreateDirectory(ApplicationDataLocation.ApplicationShadowDirectory);
      }

      // Copy source files into the shadow directory
      var sourceFiles = Directory.GetFiles(ApplicationDataLocation.ApplicationDataDirectory);
      foreach (var file in sourceFiles)
      {
        var fileInfo = new FileInfo(file);
        var destFile = Path.Combine(ApplicationDataLocation.ApplicationShadowDirectory, fileInfo.Name);
        try
        {
          // The overwrite flag is true, so a file left over from the failed delete above is
          // replaced instead of raising an IOException.
          File.Copy(file, destFile, true);
        }
        catch (DirectoryNotFoundException) { }
        catch (FileNotFoundException) { }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
      }
    }

    /// <summary>
    /// The data model supplying tasks, constants and the channel, metric and event property sets.
    /// The name queries below return empty lists while it is null. The create and property-setting
    /// paths read it without a check, so it must be assigned before they run.
    /// </summary>
    public ADM ADM { get; set; }

    /// <summary>
    /// Walks every task, every data selection and every qualified channel name, and keeps the names
    /// whose quantity equals the argument. Duplicates are kept: if two selections both list "Speed"
    /// with that quantity, "Speed" appears twice. Tasks whose DataSelections is null are skipped.
    /// </summary>
    public List<string> ChannelNames(Quantity quantity)
    {
      List<String> retList = new List<String>();
      if (null != this.ADM)
      {
        foreach (var task in this.ADM.Tasks)
        {
          if (null != task.DataSelections)
          {
            foreach (var selection in task.DataSelections)
            {
              foreach (var qualifiedChannelName in selection.ChannelNames)
              {
                if (quantity == qualifiedChannelName.Quantity)
                {
                  retList.Add(qualifiedChannelName.Name);
                }
              }
            }
          }
        }
      }

      return retList;
    }

    /// <summary>
    /// Same walk as ChannelNames with no filter, so event names from every selection are appended
    /// in task order, duplicates included.
    /// </summary>
    public List<string> EventSetNames()
    {
      List<String> retList = new List<String>();
      if (null != this.ADM)
      {
        foreach (var task in this.ADM.Tasks)
        {
          if (null != task.DataSelections)
          {
            foreach (var selection in task.DataSelections)
            {
              retList.AddRange(selection.EventNames);
            }
          }
        }
      }

      return retList;
    }

    /// <summary>
    /// Returns the keys of the model's global constants table, in that dictionary's enumeration
    /// order.
    /// </summary>
    public List<string> GlobalConstantNames()
    {
      var retList = new List<string>();
      if (null != this.ADM)
      {
        retList.AddRange(this.ADM.Constants.Keys);
      }

      return retList;
    }

    /// <summary>
    /// Expects each task's DataSelections to be non-null, because unlike ChannelNames and
    /// EventSetNames it does not test for null before looping.
    /// </summary>
    public List<string> LocalConstantNames()
    {
      List<String> retList = new List<String>();
      if (null != this.ADM)
      {
        foreach (var task in this.ADM.Tasks)
        {
          foreach (var selection in task.DataSelections)
          {
            retList.AddRange(selection.LocalConstantNames);
          }
        }
      }

      return retList;
    }

    /// <summary>
    /// Same walk and precondition as LocalConstantNames, but it collects each selection's
    /// ConstantNames.
    /// </summary>
    public List<string> ConstantNames()
    {
      List<String> retList = new List<String>();
      if (null != this.ADM)
      {
        foreach (var task in this.ADM.Tasks)
        {
          foreach (var selection in task.DataSelections)
          {
            retList.AddRange(selection.ConstantNames);
          }
        }
      }

      return retList;
    }

    /// <summary>
    /// Builds one metric per compiled metric entry, then one per metric math description whose
    /// function is registered. Compiled metrics get default properties only when the model has no
    /// property set for their name yet, so user edits survive later calls. Description metrics get
    /// their stored MetricProperties applied on every call. Descriptions whose function is unknown,
    /// or whose invocation fails, are left out of the result without any error.
    /// </summary>
    public List<DordaVio.DataAnalysis.Metric> CreateMetrics(DataSelection dataSelection)
    {
      List<DordaVio.DataAnalysis.Metric> retList = new List<DordaVio.DataAnalysis.Metric>();
      // StartCreation and EndCreation bracket every CreateInstance call in this method. The second
      // loop adds no MetricEntry instances, but it still runs before EndCreation.
      MetricEntry.StartCreation();
      foreach (var metricEntry in m_compiledMetrics.Values)
      {
        // The name and quantity from the metric's MetricInfo form the key of its property set in
        // the model.
        QuantifiedName qualifiedMetricName = new QuantifiedName(metricEntry.MetricInfo.Name, metricEntry.MetricInfo.Quantity);

        // Each compiled metric is created for the given selection and wrapped under its qualified
        // name before it is initialised.
        MetricWrapper metricWrapper = new MetricWrapper((DordaVio.DataAnalysis.Metric)metricEntry.CreateInstance(dataSelection), qualifiedMetricName);
        metricWrapper.Initialise(dataSelection);
        retList.Add(metricWrapper);

        // Only set initial property values if not already present
        if (!this.ADM.MetricProperties.Keys.Contains(qualifiedMetricName))
        {
          // No echo guard is set during these writes. The metric change handler only writes back
          // when the name is also a key of m_metricMathDescriptions.
          this.SetMetricProperty(qualifiedMetricName, m_metricPropertyDecimalPlacesDisplayName, metricWrapper.DecimalPlaces);
          this.SetMetricProperty(qualifiedMetricName, m_metricPropertyUnitDisplayName, metricWrapper.Unit);
          this.SetMetricProperty(qualifiedMetricName, m_metricPropertyUserUnitDisplayName, metricWrapper.UnitString);
          this.SetMetricProperty(qualifiedMetricName, m_metricPropertyQuantityDisplayName, metricWrapper.Quantity);

          MetricDisplayPropertiesAttribute metricDisplayPropertiesAttribute = metricEntry.MetricDisplayProperties;
          if (null != metricDisplayPropertiesAttribute)
          {
            // The attribute stores KnownColor values, and Color.FromKnownColor converts them into
            // the Color values the property set holds.
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyColorDisplayName, Color.FromKnownColor(metricDisplayPropertiesAttribute.Color));
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyUseDefaultColorDisplayName, metricDisplayPropertiesAttribute.UseDefaultColor);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyDisplayMaximumDisplayName, metricDisplayPropertiesAttribute.DisplayMaximum);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyDisplayMinimumDisplayName, metricDisplayPropertiesAttribute.DisplayMinimum);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyAutoscaleDisplayName, metricDisplayPropertiesAttribute.Autoscale);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyValueColorMaximumDisplayName, Color.FromKnownColor(metricDisplayPropertiesAttribute.MaximumValueColor));
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyValueColorMinimumDisplayName, Color.FromKnownColor(metricDisplayPropertiesAttribute.MinimumValueColor));
          }

          MetricValidRangeAttribute metricValidRangeAttribute = metricEntry.MetricValidRange;
          if (null != metricValidRangeAttribute)
          {
            // The range attribute's presence switches valid ranges on; without it, UseValidRanges
            // is not written at all.
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyUseValidRangesDisplayName, true);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyValidValueMaximumDisplayName, metricValidRangeAttribute.Maximum);
            this.SetMetricProperty(qualifiedMetricName, m_metricPropertyValidValueMinimumDisplayName, metricValidRangeAttribute.Minimum);
          }
        }
      }

      // Description-based metrics are created from whatever descriptions exist now, so a
      // description added after the last Reload is included when its function name is already
      // registered.
      foreach (var metricDescription in m_metricMathDescriptions.Values)
      {
        string functionName = metricDescription.FunctionName;
        FunctionDetails functionDetails;
        // Functions are looked up by name in the table FindFunctions fills. A description that
        // names a function not found at the last Reload produces no metric.
        if (m_advancedBasicMetricFunctions.TryGetValue(functionName, out functionDetails))
        {
          // CreateScalar returns null when the reflective invocation throws one of the exceptions
          // it catches, and that description is then skipped.
          Scalar scalar = CreateScalar(dataSelection, metricDescription, functionDetails);
          if (null != scalar)
          {
            var name = metricDescription.QuantifiedName;
            // Unit, user units and decimal places come from the function method's attributes,
            // while the name is always the description's QuantifiedName.
            var metricInfo = GetMetricInformation(functionDetails, name);
            var metric = new MathMetric(metricInfo);
            metric.Initialise(scalar);
            retList.Add(new MetricWrapper(metric, metricInfo.Name));

            // The description's own MetricProperties parameter, not the function's attributes,
            // drives the display settings of a description metric.
            var properties = this.GetParameterOfType<MetricProperties>(metricDescription);
            if (null != properties)
            {
              // The guard matters once this set is already subscribed. Without it, the first write
              // would fire MetricPropertySet_Changed, which copies all eleven set values (most
              // still old) into this same properties object. For example, after Autoscale is
              // written, the old DecimalPlaces would overwrite properties.DecimalPlaces, so the
              // next line would write the old value back.
              this.m_changingMetricProperties = true;
              this.SetMetricProperty(name, m_metricPropertyAutoscaleDisplayName, properties.Autoscale);
              this.SetMetricProperty(name, m_metricPropertyDecimalPlacesDisplayName, properties.DecimalPlaces);
              this.SetMetricProperty(name, m_metricPropertyDisplayMaximumDisplayName, properties.DisplayMaximum);
              this.SetMetricProperty(name, m_metricPropertyDisplayMinimumDisplayName, properties.DisplayMinimum);
              this.SetMetricProperty(name, m_metricPropertyUseDefaultColorDisplayName, properties.UseDefaultColor);
              this.SetMetricProperty(name, m_metricPropertyColorDisplayName, properties.Color);
              this.SetMetricProperty(name, m_metricPropertyValueColorMaximumDisplayName, properties.MaximumValueColor);
              this.SetMetricProperty(name, m_metricPropertyValueColorMinimumDisplayName, properties.MinimumValueColor);
              this.SetMetricProperty(name, m_metricPropertyUseValidRangesDisplayName, properties.UseValidRanges);
              this.SetMetricProperty(name, m_metricPropertyValidValueMaximumDisplayName, properties.ValidValueMaximum);
              this.SetMetricProperty(name, m_metricPropertyValidValueMinimumDisplayName, properties.ValidValueMinimum);
              this.m_changingMetricProperties = false;
            }
          }
        }
      }

      // Closes the bracket opened by StartCreation, after both loops have run.
      MetricEntry.EndCreation();
      return retList;
    }

    /// <summary>
    /// Produces one channel for each metric description whose function is registered and whose
    /// MetricOutputChannelProperties is present and Enabled. Each channel is the description's
    /// scalar converted by CreateScalarChannel. Decimal places come from the description's
    /// MetricProperties when present, otherwise from the function attributes: DecimalPlaces 3 in
    /// MetricProperties gives 3, and with no MetricProperties an attribute value of 2 gives 2.
    /// </summary>
    public List<Channel> CreateMetricOutputChannels(DataSelection dataSelection)
    {
      List<Channel> channels = new List<Channel>();

      foreach (var metricDescription in m_metricMathDescriptions.Values)
      {
        string functionName = metricDescription.FunctionName;
        FunctionDetails functionDetails;
        if (m_advancedBasicMetricFunctions.TryGetValue(functionName, out functionDetails))
        {
          // A missing or disabled output-channel parameter skips the description before any scalar
          // is built.
          MetricOutputChannelProperties metricOutputChannelProperties = GetParameterOfType<MetricOutputChannelProperties>(metricDescription);
          if ((null != metricOutputChannelProperties) && (metricOutputChannelProperties.Enabled))
          {
            // This scalar is created separately from the one CreateMetrics builds for the same
            // description.
            Scalar scalar = CreateScalar(dataSelection, metricDescription, functionDetails);
            if (null != scalar)
            {
              var name = metricDescription.QuantifiedName;
              var metricProperties = GetParameterOfType<MetricProperties>(metricDescription);
              var metricInformation = GetMetricInformation(functionDetails, name);
              // The description's name is also the channel's name. CreateScalarChannel writes the
              // channel properties under that name.
              var channel = CreateScalarChannel(scalar,
                                                name,
                                                metricProperties?.DecimalPlaces ?? metricInformation.DecimalPlaces,
                                                metricInformation.Unit,
                                                metricInformation.UserUnits,
                                                metricOutputChannelProperties.Mode);
              // CreateScalarChannel does not take the selection, so it is attached here, before
              // the channel is wrapped.
              channel.DataSelection = dataSelection;
              channels.Add(new ChannelWrapper(channel, name));
            }
          }
        }
      }

      return channels;
    }

    /// <summary>
    /// Invokes the registered function with a null target, so only static functions work, and
    /// passes the description's FullObject array as the arguments. Any of the listed reflection
    /// errors, including TargetInvocationException (an exception thrown inside the function), makes
    /// the method return null instead of propagating.
    /// </summary>
    private static Scalar CreateScalar(DataSelection dataSelection, MathDescription metricDescription, FunctionDetails function)
    {
      Scalar scalar = null;
      try
      {
        // The result must be a Scalar, because the cast is outside the caught exception types.
        scalar = (Scalar)function.MethodInfo.Invoke(null, metricDescription.FullObject());
        scalar.DataSelection = dataSelection;
      }
      catch (TargetException) { }
      catch (ArgumentException) { }
      catch (TargetInvocationException) { }
      catch (TargetParameterCountException) { }
      catch (MethodAccessException) { }
      catch (System.InvalidOperationException) { }

      return scalar;
    }

    /// <summary>
    /// Concatenates the keys of the compiled channel creators, the channel descriptions and the
    /// scalar-as-channel entries, in that order. A name present in more than one table appears more
    /// than once. CreateAdvancedMathChannel resolves a name in the same order.
    /// </summary>
    public List<DordaVio.DataAnalysis.QuantifiedName> AdvancedMathChannels
    {
      get
      {
        List<DordaVio.DataAnalysis.QuantifiedName> channels = new List<DordaVio.DataAnalysis.QuantifiedName>();
        foreach (var kvp in m_compiledChannels)
        {
          channels.Add(kvp.Key);
        }
        foreach (var kvp in m_channelMathDescriptions)
        {
          channels.Add(kvp.Key);
        }
        foreach (var kvp in m_scalarChannels)
        {
          channels.Add(kvp.Key);
        }

        return channels;
      }
    }

    /// <summary>
    /// Compiled event-set names come first, then description names. The description values' Name
    /// equals their key, because the setter and AddEventMathDescription store descriptions under
    /// Name.
    /// </summary>
    public List<String> AdvancedMathEventSets
    {
      get
      {
        List<String> eventSets = new List<String>();
        if (m_compiledEventSets.Any())
        {
          foreach (var kvp in m_compiledEventSets)
          {
            eventSets.Add(kvp.Key);
          }
        }
        if (m_eventMathDescriptions.Any())
        {
          foreach (var kvp in m_eventMathDescriptions)
          {
            eventSets.Add(kvp.Value.Name);
          }
        }

        return eventSets;
      }
    }

    /// <summary>
    /// Resolves a name against three tables in a fixed order: compiled channel creators, then
    /// channel descriptions, then metrics flagged to generate scalar channels. The first table that
    /// holds the name decides. Returns the channel wrapped with its name and bound to the
    /// selection, or null when the name is unknown or creation failed.
    /// </summary>
    public Channel CreateAdvancedMathChannel(QuantifiedName quantifiedName, DataSelection dataSelection)
    {
      Channel channel = null;
      MethodInfo methodInfo;
      Channel wrappedChannel = null;
      // Compiled creators take precedence, so a description with the same QuantifiedName is never
      // used while a compiled creator exists.
      if (m_compiledChannels.TryGetValue(quantifiedName, out methodInfo))
      {
        try
        {
          // The creator is a parameterless static method. Its display attribute is applied on
          // every creation without an echo guard, unlike CreateMetrics, which seeds compiled
          // metrics only when no property set exists.
          channel = (Channel)methodInfo.Invoke(null, new object[0]);
          ChannelDisplayPropertiesAttribute channelDisplayPropertiesAttribute = methodInfo.GetCustomAttributes(typeof(ChannelDisplayPropertiesAttribute), true).FirstOrDefault() as ChannelDisplayPropertiesAttribute;
          if (null != channelDisplayPropertiesAttribute)
          {
            SetChannelProperty(quantifiedName, m_channelPropertyAutoscalePropertyDisplayName, channelDisplayPropertiesAttribute.Autoscale);
            SetChannelProperty(quantifiedName, m_channelPropertyDisplayMaximumPropertyDisplayName, channelDisplayPropertiesAttribute.DisplayMaximum);
            SetChannelProperty(quantifiedName, m_channelPropertyDisplayMinimumPropertyDisplayName, channelDisplayPropertiesAttribute.DisplayMinimum);
            SetChannelProperty(quantifiedName, m_channelPropertyUseDefaultColorPropertyDisplayName, channelDisplayPropertiesAttribute.UseDefaultColor);
            SetChannelProperty(quantifiedName, m_channelPropertyColorPropertyDisplayName, Color.FromKnownColor(channelDisplayPropertiesAttribute.Color));
          }
        }
        catch (TargetException) { }
        catch (ArgumentException) { }
        catch (TargetInvocationException) { }
        catch (TargetParameterCountException) { }
        catch (MethodAccessException) { }
        catch (System.InvalidOperationException) { }
      }
      else
      {
        MathDescription mathDescription;
        // Description channels need both the description and its named function, which must be
        // registered in the channel function table.
        if (m_channelMathDescriptions.TryGetValue(quantifiedName, out mathDescription))
        {
          string functionName = mathDescription.FunctionName;
          FunctionDetails functionDetails;
          if (m_advancedBasicChannelFunctions.TryGetValue(functionName, out functionDetails))
          {
            try
            {
              // When the invocation throws, the channel stays null. The description's properties
              // below are still written to the property set.
              channel = (Channel)functionDetails.MethodInfo.Invoke(null, mathDescription.FullObject());
            }
            catch (TargetException) { }
            catch (ArgumentException) { }
            catch (TargetInvocationException) { }
            catch (TargetParameterCountException) { }
            catch (MethodAccessException) { }
            catch (System.InvalidOperationException) { }

            // The description's ChannelProperties parameter is pushed into the model's property
            // set, so the display reflects the stored values.
            var properties = this.GetParameterOfType<ChannelProperties>(mathDescription);
            if (null != properties)
            {
              // Prevents ChannelPropertySet_Changed from copying partly updated set values back
              // into the same ChannelProperties object between these five writes.
              this.m_changingChannelProperties = true;
              this.SetChannelProperty(quantifiedName, m_channelPropertyAutoscalePropertyDisplayName, properties.Autoscale);
              this.SetChannelProperty(quantifiedName, m_channelPropertyDecimalPlacesPropertyDisplayName, properties.DecimalPlaces);
              this.SetChannelProperty(quantifiedName, m_channelPropertyDisplayMaximumPropertyDisplayName, properties.Max);
              this.SetChannelProperty(quantifiedName, m_channelPropertyDisplayMinimumPropertyDisplayName, properties.Min);
              this.SetChannelProperty(quantifiedName, m_channelPropertyColorPropertyDisplayName, properties.Color);
              this.m_changingChannelProperties = false;
            }
          }
        }
        else
        {
          ScalarAsChannelEntry scalarChannelEntry;
          // The last fallback is metrics that carry GenerateScalarAsChannel; these are keyed by
          // the metric's name and quantity.
          if (m_scalarChannels.TryGetValue(quantifiedName, out scalarChannelEntry))
          {
            var metricEntry = scalarChannelEntry.MetricEntry;
            // A fresh metric instance is created for the selection only to take its Data scalar.
            // Decimal places, units and region mode come from the metric's registration.
            var scalar = ((DordaVio.DataAnalysis.Metric)metricEntry.CreateInstance(dataSelection)).Data;
            var metricInfo = metricEntry.MetricInfo;
            channel = this.CreateScalarChannel(scalar, quantifiedName, metricInfo.DecimalPlaces, metricInfo.Unit, metricInfo.UserUnits, scalarChannelEntry.RegionMode);
          }
        }
      }

      // All three paths share this step, so a non-null result is always bound to the selection and
      // wrapped under the requested name.
      if (null != channel)
      {
        channel.DataSelection = dataSelection;
        wrappedChannel = new ChannelWrapper(channel, quantifiedName);
      }

      return wrappedChannel;
    }

    /// <summary>
    /// Converts a scalar into a channel with PiMath.ScalarAsChannel using the given region mode. It
    /// then writes autoscale on, decimal places, unit and user units into the channel property set
    /// under the given name, with the echo guard set. The selection is not set here; callers attach
    /// it.
    /// </summary>
    internal Channel CreateScalarChannel(Scalar scalar,
                                         QuantifiedName quantifiedName,
                                         int decimalPlaces,
                                         Unit unit,
                                         string userUnits,
                                         ScalarAsChannelRegionMode regionMode)
    {
      // The region mode is passed through unchanged from either the GenerateScalarAsChannel
      // attribute or the output-channel parameters.
      var channel = PiMath.ScalarAsChannel(scalar, regionMode);

      // Without the guard, the change handler would read the partly written set and, if a channel
      // description shares this name, overwrite its ChannelProperties.
      this.m_changingChannelProperties = true;
      this.SetChannelProperty(quantifiedName, m_channelPropertyAutoscalePropertyDisplayName, true);
      this.SetChannelProperty(quantifiedName, m_channelPropertyDecimalPlacesPropertyDisplayName, decimalPlaces);
      this.SetChannelProperty(quantifiedName, m_channelPropertyUnitPropertyDisplayName, unit);
      this.SetChannelProperty(quantifiedName, m_channelPropertyUserUnitPropertyDisplayName, userUnits);
      this.m_changingChannelProperties = false;

      return channel;
    }

    /// <summary>
    /// Returns the first parameter object that is a T, or null when there is none. OfType skips
    /// null entries, and order matters when a description holds more than one T.
    /// </summary>
    T GetParameterOfType<T>(MathDescription mathDescription) where T : class
    {
      var parameters = mathDescription.Parameters.OfType<T>();
      var parameter = parameters.FirstOrDefault();

      return parameter;
    }

    /// <summary>
    /// Fetches the model's channel property set by name, writes one value and subscribes to the set
    /// on first use. The Contains check stops a set from being subscribed twice, so each edit runs
    /// the handler once. Sets recorded here are detached by UnSubscribeChannelProperties. A null
    /// set makes the call do nothing.
    /// </summary>
    private void SetChannelProperty(QuantifiedName quantifiedName, string propertyName, object propertyValue)
    {
      PropertySet propertySet = this.ADM.ChannelProperties[quantifiedName];
      if (null != propertySet)
      {
        propertySet.SetPropertyValue(propertyName, propertyValue);
        // Subscription happens after the write, so the first value ever written to a set raises no
        // handler call here.
        if (!m_channelPropertySets.Contains(propertySet))
        {
          propertySet.Changed += new EventHandler(ChannelPropertySet_Changed);
          m_channelPropertySets.Add(propertySet);
        }
      }
    }

    /// <summary>
    /// Same pattern as SetChannelProperty for metric property sets. Each set is subscribed at most
    /// once and tracked for later detaching.
    /// </summary>
    private void SetMetricProperty(QuantifiedName quantifiedName, string propertyName, object propertyValue)
    {
      PropertySet propertySet = this.ADM.MetricProperties[quantifiedName];
      if (null != propertySet)
      {
        propertySet.SetPropertyValue(propertyName, propertyValue);
        if (!m_metricPropertySets.Contains(propertySet))
        {
          propertySet.Changed += new EventHandler(MetricPropertySet_Changed);
          m_metricPropertySets.Add(propertySet);
        }
      }
    }

    /// <summary>
    /// Same pattern again for event property sets, keyed by plain event-set name instead of a
    /// QuantifiedName.
    /// </summary>
    private void SetEventSetProperty(String name, string propertyName, object propertyValue)
    {
      PropertySet propertySet = this.ADM.EventProperties[name];
      if (null != propertySet)
      {
        propertySet.SetPropertyValue(propertyName, propertyValue);
        if (!m_eventPropertySets.Contains(propertySet))
        {
          propertySet.Changed += new EventHandler(EventPropertySet_Changed);
          m_eventPropertySets.Add(propertySet);
        }
      }
    }

    /// <summary>
    /// Detaches from channel, metric and event property sets alike and empties all three tracking
    /// lists. Every description setter calls it, so subscriptions exist only again after the next
    /// SetXProperty call on each set.
    /// </summary>
    private void UnSubscribeChannelProperties()
    {
      foreach (PropertySet property in m_channelPropertySets)
      {
        if (null != property)
        {
          // Removing through a newly built delegate works because delegate equality compares
          // target and method.
          property.Changed -= new EventHandler(ChannelPropertySet_Changed);
        }
      }
      m_channelPropertySets.Clear();

      foreach (PropertySet property in m_metricPropertySets)
      {
        if (null != property)
        {
          property.Changed -= new EventHandler(MetricPropertySet_Changed);
        }
      }
      m_metricPropertySets.Clear();

      foreach (PropertySet property in m_eventPropertySets)
      {
        if (null != property)
        {
          property.Changed -= new EventHandler(EventPropertySet_Changed);
        }
      }
      m_eventPropertySets.Clear();
    }

    /// <summary>
    /// Carries a user edit back into a channel description. It rebuilds the QuantifiedName from the
    /// set's tag-name and quantity values, finds the description with that name and copies five
    /// display values into its ChannelProperties parameter. Sets that belong to compiled or scalar
    /// channels have no description and are ignored.
    /// </summary>
    private void ChannelPropertySet_Changed(object sender, EventArgs e)
    {
      // True only while the manager itself is writing channel properties, which stops those writes
      // from echoing back.
      if (!this.m_changingChannelProperties)
      {
        PropertySet propertySet = sender as PropertySet;
        if (null != propertySet)
        {
          // The key is rebuilt from the set's own values, so the tag name and quantity stored in
          // the set must match the description's QuantifiedName.
          string tagName = propertySet.GetPropertyValue(m_channelPropertyTagNamePropertyDisplayName) as string;
          Quantity quantity = (Quantity)propertySet.GetPropertyValue(this.m_channelPropertyQuantityPropertyDisplayName);
          QuantifiedName quantifiedName = new QuantifiedName(tagName, quantity);
          MathDescription mathDescription;
          if (m_channelMathDescriptions.TryGetValue(quantifiedName, out mathDescription))
          {
            var properties = this.GetParameterOfType<ChannelProperties>(mathDescription);
            if (null != properties)
            {
              // Each value is cast to a fixed type, so the set must hold a bool, an int, two
              // doubles and a Color under these names.
              properties.Autoscale = (bool)propertySet.GetPropertyValue(m_channelPropertyAutoscalePropertyDisplayName);
              properties.DecimalPlaces = (int)propertySet.GetPropertyValue(m_channelPropertyDecimalPlacesPropertyDisplayName);
              properties.Max = (double)propertySet.GetPropertyValue(m_channelPropertyDisplayMaximumPropertyDisplayName);
              properties.Min = (double)propertySet.GetPropertyValue(m_channelPropertyDisplayMinimumPropertyDisplayName);
              properties.Color = (Color)propertySet.GetPropertyValue(m_channelPropertyColorPropertyDisplayName);
            }
          }
        }
      }
    }

    /// <summary>
    /// Metric counterpart of the channel handler. It looks up the description by the set's tag-name
    /// value, read here as a QuantifiedName, and copies eleven display and range values into its
    /// MetricProperties.
    /// </summary>
    private void MetricPropertySet_Changed(object sender, EventArgs e)
    {
      if (!this.m_changingMetricProperties)
      {
        PropertySet propertySet = sender as PropertySet;
        if (null != propertySet)
        {
          // Unlike the channel handler, no quantity is combined here; the tag-name value itself
          // must be the QuantifiedName key.
          QuantifiedName quantifiedName = propertySet.GetPropertyValue(m_metricPropertyTagNameDisplayName) as QuantifiedName;
          MathDescription mathDescription;
          if (m_metricMathDescriptions.TryGetValue(quantifiedName, out mathDescription))
          {
            var properties = GetParameterOfType<MetricProperties>(mathDescription);
            if (null != properties)
            {
              properties.Autoscale = (bool)propertySet.GetPropertyValue(m_metricPropertyAutoscaleDisplayName);
              properties.DecimalPlaces = (int)propertySet.GetPropertyValue(m_metricPropertyDecimalPlacesDisplayName);
              properties.DisplayMaximum = (double)propertySet.GetPropertyValue(m_metricPropertyDisplayMaximumDisplayName);
              properties.DisplayMinimum = (double)propertySet.GetPropertyValue(m_metricPropertyDisplayMinimumDisplayName);
              properties.Color = (Color)propertySet.GetPropertyValue(m_metricPropertyColorDisplayName);
              properties.UseDefaultColor = (bool)propertySet.GetPropertyValue(m_metricPropertyUseDefaultColorDisplayName);
              properties.MaximumValueColor = (Color)propertySet.GetPropertyValue(m_metricPropertyValueColorMaximumDisplayName);
              properties.MinimumValueColor = (Color)propertySet.GetPropertyValue(m_metricPropertyValueColorMinimumDisplayName);
              properties.UseValidRanges = (bool)propertySet.GetPropertyValue(m_metricPropertyUseValidRangesDisplayName);
              properties.ValidValueMaximum = (double)propertySet.GetPropertyValue(m_metricPropertyValidValueMaximumDisplayName);
              properties.ValidValueMinimum = (double)propertySet.GetPropertyValue(m_metricPropertyValidValueMinimumDisplayName);
            }
          }
        }
      }
    }

    /// <summary>
    /// Event counterpart. It looks up the description by the string tag name and copies color and
    /// priority into its EventSetProperties.
    /// </summary>
    private void EventPropertySet_Changed(object sender, EventArgs e)
    {
      if (!this.m_changingEventProperties)
      {
        PropertySet propertySet = sender as PropertySet;
        if (null != propertySet)
        {
          String tagName = propertySet.GetPropertyValue(m_eventSetPropertyTagNameDisplayName) as String;
          MathDescription mathDescription;
          if (m_eventMathDescriptions.TryGetValue(tagName, out mathDescription))
          {
            var properties = GetParameterOfType<EventSetProperties>(mathDescription);
            if (null != properties)
            {
              properties.Color = (Color)propertySet.GetPropertyValue(m_eventSetPropertyColorDisplayName);
              properties.Priority = (int)propertySet.GetPropertyValue(m_eventSetPropertyPriorityDisplayName);
            }
          }
        }
      }
    }

    /// <summary>
    /// Compiled event-set creators are checked first, then event descriptions with a registered
    /// function. Either result is wrapped under the requested name and bound to the selection; null
    /// means the name is unknown or creation failed.
    /// </summary>
    public EventSet CreateAdvancedMathEventSet(string name, DataSelection dataSelection)
    {
      EventSet eventSet = null;
      MethodInfo methodInfo;
      if (m_compiledEventSets.TryGetValue(name, out methodInfo))
      {
        try
        {
          // The creator takes no arguments. A failing invocation leaves eventSet null, but the
          // display attribute below is still applied.
          eventSet = new EventSetWrapper((EventSet)methodInfo.Invoke(null, new object[0]), name);
        }
        catch (TargetException) { }
        catch (ArgumentException) { }
        catch (TargetInvocationException) { }
        catch (TargetParameterCountException) { }
        catch (MethodAccessException) { }
        catch (System.InvalidOperationException) { }

        PropertySet propertySet;
        this.ADM.EventProperties.TryGetValue(name, out propertySet);

        // Attribute values are written on every call without an echo guard.
        EventSetDisplayPropertiesAttribute eventSetDisplayPropertiesAttributes = methodInfo.GetCustomAttributes(typeof(EventSetDisplayPropertiesAttribute), true).FirstOrDefault() as EventSetDisplayPropertiesAttribute;
        if (null != eventSetDisplayPropertiesAttributes)
        {
          SetEventSetProperty(name, m_eventSetPropertyColorDisplayName, Color.FromKnownColor(eventSetDisplayPropertiesAttributes.Color));
          SetEventSetProperty(name, m_eventSetPropertyPriorityDisplayName, eventSetDisplayPropertiesAttributes.Priority);
        }
      }
      else
      {
        // A description is used only when no compiled event set has the same name.
        MathDescription mathDescription;
        if (m_eventMathDescriptions.TryGetValue(name, out mathDescription))
        {
          string functionName = mathDescription.FunctionName;
          FunctionDetails functionDetails = null;
          if (m_advancedBasicEventFunctions.TryGetValue(functionName, out functionDetails))
          {
            try
            {
              eventSet = new EventSetWrapper((EventSet)functionDetails.MethodInfo.Invoke(null, mathDescription.FullObject()), name);
            }
            catch (TargetException) { }
            catch (ArgumentException) { }
            catch (TargetInvocationException) { }
            catch (TargetParameterCountException) { }
            catch (MethodAccessException) { }
            catch (System.InvalidOperationException) { }

            var properties = GetParameterOfType<EventSetProperties>(mathDescription);
            if (null != properties)
            {
              // The guard stops EventPropertySet_Changed from writing partly updated values back
              // into this same EventSetProperties object.
              this.m_changingEventProperties = true;
              this.SetEventSetProperty(name, m_eventSetPropertyColorDisplayName, properties.Color);
              this.SetEventSetProperty(name, m_eventSetPropertyPriorityDisplayName, properties.Priority);
              this.m_changingEventProperties = false;
            }
          }
        }
      }

      // The selection is set on the wrapper, not on the event set it wraps.
      if (null != eventSet)
      {
        eventSet.DataSelection = dataSelection;
      }
      return eventSet;
    }

    /// <summary>
    /// Rebuilds every compiled table from source folders and libraries while the wait cursor shows.
    /// It then raises AdvancedMathChanged, ChannelsChanged, EventsChanged, MetricsChanged and
    /// MetricOutputChannelsChanged in that order. Descriptions are kept, so they resolve against
    /// the newly found functions.
    /// </summary>
    public void Reload()
    {
      var original = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      // Makes sure AddCompilerError has a collection before the scan. Compile then replaces it
      // with the compile results' collection, and later scan messages are appended to that
      // collection.
      if (m_compilerErrors != null)
      {
        m_compilerErrors.Clear();
      }
      else
      {
        m_compilerErrors = new CompilerErrorCollection();
      }

      // Any exception escaping the scan skips the cursor restore and all the change events below.
      FindAdvancedMath();

      Cursor.Current = original;

      // The events are raised after the cursor is restored.
      OnAdvancedMathChanged();
      OnChannelsChanged();
      OnEventsChanged();
      OnMetricsChanged();
      OnMetricOutputChannelsChanged();
    }

    /// <summary>
    /// Holds compile errors and warnings plus the validation messages AddCompilerError appends
    /// during scanning. It is null until the first Reload.
    /// </summary>
    public CompilerErrorCollection CompilerErrors
    {
      get { return m_compilerErrors; }
    }


    /// <summary>
    /// Compiled metric names come first, then description names that are not already in the list. A
    /// description named like a compiled metric therefore appears once.
    /// </summary>
    internal List<String> MetricNames
    {
      get
      {
        var names = new List<String>();
        foreach (var kvp in m_compiledMetrics)
        {
          names.Add(kvp.Key);
        }
        foreach (var metricDescription in m_metricMathDescriptions.Values)
        {
          // Contains is a linear scan, so building the list costs time proportional to the product
          // of the two counts.
          if (!names.Contains(metricDescription.Name))
          {
            names.Add(metricDescription.Name);
          }
        }

        return names;
      }
    }

    /// <summary>
    /// Clears the compiled and function tables, but not the descriptions. It then collects the
    /// shadow paths of libraries marked Use and the top-level .cs files of existing folders set to
    /// build. Those files are compiled into one assembly that references the libraries, and the
    /// result is scanned. Each library is then loaded and scanned. Because source is scanned first,
    /// a name defined in both keeps the source definition and the library one is reported as a
    /// duplicate.
    /// </summary>
    private void FindAdvancedMath()
    {
      // m_metricOutputChannelProperties is not cleared here, so output-channel change tracking
      // survives a Reload.
      m_compiledMetrics.Clear();
      m_compiledChannels.Clear();
      m_scalarChannels.Clear();
      m_compiledEventSets.Clear();
      m_advancedBasicChannelFunctions.Clear();
      m_advancedBasicEventFunctions.Clear();
      m_advancedBasicMetricFunctions.Clear();

      // Libraries are referenced by their shadow paths, the copies made by
      // UpdateShadowLibraryFile.
      List<String> libraries = new List<string>();
      foreach (var library in m_settingsHelper.Libraries)
      {
        if (library.Use)
        {
          libraries.Add(library.ShadowSource);
        }
      }

      List<String> folderSourceFiles = new List<string>();
      foreach (var folder in m_settingsHelper.Folders)
      {
        if ((FolderProperties.BuildFolder.Yes == folder.Build) && Directory.Exists(folder.Source))
        {
          // Only files matching *.cs directly in the folder are compiled; subfolders are not
          // searched.
          var files = Directory.GetFiles(folder.Source, "*.cs");
          folderSourceFiles.AddRange(files);
        }
      }

      // A source error anywhere makes Compile return null, so nothing from the source folders is
      // registered. The libraries are still scanned below.
      var assembly = Compile(folderSourceFiles, libraries);
      if (null != assembly)
      {
        FindAdvancedMath(assembly);
        FindFunctions(assembly);
      }

      // Libraries are scanned in settings order, so for duplicate names across libraries the
      // earlier library wins.
      foreach (var library in libraries)
      {
        Assembly libraryAssembly = null;
        try
        {
          // A library that fails to load is skipped without adding an error entry.
          libraryAssembly = Assembly.LoadFrom(library);
        }
        catch (ArgumentNullException) { }
        catch (FileNotFoundException) { }
        catch (FileLoadException) { }
        catch (BadImageFormatException) { }
        catch (ArgumentException) { }
        if (null != libraryAssembly)
        {
          this.FindAdvancedMath(libraryAssembly);
          this.FindFunctions(libraryAssembly);
        }
      }
    }

    /// <summary>
    /// Compiles all files into one in-memory DLL. It references core framework assemblies, the
    /// assemblies that define Metric and Unit, and every enabled library. The assembly is returned
    /// only when the results contain no errors; warnings alone still yield it. The results' error
    /// collection becomes m_compilerErrors either way.
    /// </summary>
    private Assembly Compile(List<string> sourceFiles, List<string> libraries)
    {
      Assembly compiledAssembly = null;
      using (var compiler = new Microsoft.CSharp.CSharpCodeProvider())
      {
        // GenerateInMemory makes CompiledAssembly available without a caller-managed output file.
        CompilerParameters parameters = new CompilerParameters
        {
          GenerateExecutable = false,
          GenerateInMemory = true,
        };

        parameters.ReferencedAssemblies.Add("System.dll");
        parameters.ReferencedAssemblies.Add("System.Data.dll");
        parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
        parameters.ReferencedAssemblies.Add("System.Xml.dll");
        parameters.ReferencedAssemblies.Add("System.Drawing.dll");
        // The location of the host's own assemblies lets user code derive from Metric and the
        // other base types the scan looks for.
        parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(DordaVio.DataAnalysis.Metric)).Location);
        parameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(DordaVio.Unit)).Location);

        foreach (var library in libraries)
        {
          parameters.ReferencedAssemblies.Add(library);
        }

        // All files go into one compilation, so one broken file fails the whole source set.
        var results = compiler.CompileAssemblyFromFile(parameters, sourceFiles.ToArray());
        // This replaces the collection Reload prepared, so the scan's validation messages are
        // appended to the compile results.
        this.m_compilerErrors = results.Errors;
        // HasErrors ignores warnings, so a build with warnings only still yields an assembly.
        if (!this.m_compilerErrors.HasErrors)
        {
          compiledAssembly = results.CompiledAssembly;
        }
      }

      return compiledAssembly;
    }

    /// <summary>
    /// Registers attributed function methods for channel, event and metric descriptions. Every
    /// public method is checked for ChannelFunction, then EventSetFunction, then MetricFunction,
    /// and the first attribute found decides, so a method carrying two of them is registered only
    /// under the first. A method whose signature fails IsValidFunction is skipped without an error
    /// entry. The first function registered under a name wins, and later ones with that name are
    /// reported as duplicates.
    /// </summary>
    private void FindFunctions(Assembly assembly)
    {
      Type[] types = null;
      try
      {
        // A partial type-load failure makes the whole assembly contribute no functions, because
        // the partial type list the exception carries is not used.
        types = assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException)
      {

      }

      if (null != types)
      {
        foreach (var type in types)
        {
          MethodInfo[] methodInfos = null;
          try
          {
            // GetMethods without flags returns public instance and static methods, including
            // inherited ones. Functions are invoked with a null target, however, so only static
            // ones can run.
            methodInfos = type.GetMethods();
          }
          catch (Exception)
          {

          }

          if (null != methodInfos)
          {
            foreach (var methodInfo in methodInfos)
            {
              var found = false;

              // The inherit flag also finds attributes declared on an overridden base method.
              var channelFunctionAttribute = methodInfo.GetCustomAttributes(typeof(ChannelFunctionAttribute), true).FirstOrDefault() as ChannelFunctionAttribute;
              if (null != channelFunctionAttribute)
              {
                if (IsValidFunction(methodInfo))
                {
                  var name = channelFunctionAttribute.Name;
                  var quantity = channelFunctionAttribute.Quantity;
                  var functionDetails = new FunctionDetails(name, quantity, methodInfo);
                  // The table is keyed by the attribute's name, not the method name, so two
                  // methods with one attribute name clash even in different types.
                  if (!m_advancedBasicChannelFunctions.ContainsKey(name))
                  {
                    m_advancedBasicChannelFunctions.Add(name, functionDetails);
                  }
                  else
                  {
                    this.AddCompilerError(string.Format("Duplicate basic channel function name \"{0}\".", name));
                  }
                }
                // Set even when the signature is invalid, so an invalid channel function is not
                // then tested for the other two attributes.
                found = true;
              }

              if (!found)
              {
                var eventSetFunctionAttribute = methodInfo.GetCustomAttributes(typeof(EventSetFunctionAttribute), true).FirstOrDefault() as EventSetFunctionAttribute;
                if (null != eventSetFunctionAttribute)
                {
                  if (IsValidFunction(methodInfo))
                  {
                    var name = eventSetFunctionAttribute.Name;
                    var functionDetails = new FunctionDetails(name, methodInfo);
                    if (!m_advancedBasicEventFunctions.ContainsKey(name))
                    {
                      m_advancedBasicEventFunctions.Add(name, functionDetails);
                    }
                    else
                    {
                      this.AddCompilerError(string.Format("Duplicate basic event function name \"{0}\".", name));
                    }
                  }
                  found = true;
                }

                if (!found)
                {
                  var metricFunctionAttribute = methodInfo.GetCustomAttributes(typeof(MetricFunctionAttribute), true).FirstOrDefault() as MetricFunctionAttribute;
                  if (null != metricFunctionAttribute)
                  {
                    if (IsValidFunction(methodInfo))
                    {
                      var name = metricFunctionAttribute.Name;
                      var quantity = metricFunctionAttribute.Quantity;
                      var functionDetails = new FunctionDetails(name, quantity, methodInfo);
                      if (!m_advancedBasicMetricFunctions.ContainsKey(name))
                      {
                        m_advancedBasicMetricFunctions.Add(name, functionDetails);
                      }
                      else
                      {
                        this.AddCompilerError(string.Format("Duplicate basic metric function name \"{0}\".", name));
                      }
                    }
                    found = true;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Accepts a method when every parameter after the first is a string, Scalar, bool, int or
    /// double, or a QuantifiedName marked ChannelParameter. The first parameter is never checked,
    /// and a method with zero or one parameter always passes. For example (X, double,
    /// [ChannelParameter] QuantifiedName) passes, while (X, float) fails at index 1.
    /// </summary>
    private bool IsValidFunction(MethodInfo methodInfo)
    {
      var isValid = true;
      var parameters = methodInfo.GetParameters();
      // Starting at 1 leaves the first parameter's type unchecked.
      for (int i = 1; i < parameters.Length; i++)
      {
        var parameter = parameters[i];
        var type = parameter.ParameterType;

        var pass = false;
        // Types are compared exactly, so a nullable int, a subclass of Scalar or an unmarked
        // QuantifiedName fails.
        if (typeof(QuantifiedName) == type)
        {
          if (parameter.GetCustomAttributes(typeof(ChannelParameterAttribute), true).Any())
          {
            pass = true;
          }
        }
        else if ((typeof(string) == type) ||
                 (typeof(Scalar) == type) ||
                 (typeof(Boolean) == type) ||
                 (typeof(int) == type) ||
                 (typeof(double) == type))
        {
          pass = true;
        }

        if (!pass)
        {
          isValid = false;
          break;
        }
      }

      return isValid;
    }

    /// <summary>
    /// Classifies each type by base class, in order: Metric subclasses, MathMetricGroup subclasses
    /// (through their public Metric-typed fields), then MetricCreators, ChannelCreators and
    /// EventSetCreators (through their public static methods). For each candidate it rejects
    /// misplaced display or range attributes, requires the Info attribute, validates ranges and
    /// registers the entry, adding an error entry on every rejection. Creator methods are also
    /// invoked once by TestCanCreate.
    /// </summary>
    private void FindAdvancedMath(Assembly assembly)
    {
      Type[] types = null;
      try
      {
        types = assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException)
      {

      }

      if (null != types)
      {
        foreach (var type in types)
        {
          // IsSubclassOf excludes Metric itself, and the else-if chain means a type matching an
          // earlier branch is never checked against later ones.
          if (type.IsSubclassOf(typeof(DordaVio.DataAnalysis.Metric)))
          {
            // Channel and event-set display attributes on a metric type are reported here, and the
            // type is then skipped entirely.
            if (ValidateOptionalAttributesPresence(typeof(DordaVio.DataAnalysis.Metric), type.GetCustomAttributes(true).OfType<Attribute>()))
            {
              MetricInfoAttribute metricInfoAttribute = type.GetCustomAttributes(typeof(MetricInfoAttribute), true).OfType<MetricInfoAttribute>().FirstOrDefault();
              MetricValidRangeAttribute metricValidRangeAttribute = type.GetCustomAttributes(typeof(MetricValidRangeAttribute), true).OfType<MetricValidRangeAttribute>().FirstOrDefault();
              MetricDisplayPropertiesAttribute metricDisplayPropertiesAttribute = type.GetCustomAttributes(typeof(MetricDisplayPropertiesAttribute), true).OfType<MetricDisplayPropertiesAttribute>().FirstOrDefault();
              // Without MetricInfo the type is not registered. An error is reported only if it
              // carries a range or display attribute, and only the first of the two, because of
              // the else-if.
              if (null != metricInfoAttribute)
              {
                var valid = true;
                // Both ranges are checked before the entry is added, so both problems are
                // reported. Minimum 0 and Maximum 100 pass; Minimum 5 and Maximum 1 fail, as does
                // a NaN bound.
                if ((null != metricValidRangeAttribute) && (!ValidateRangeValues(metricValidRangeAttribute.Minimum, metricValidRangeAttribute.Maximum)))
                {
                  this.AddCompilerError(string.Format("Invalid value range for \"{0}\".", metricInfoAttribute.Name));
                  valid = false;
                }

                if ((null != metricDisplayPropertiesAttribute) && (!ValidateRangeValues(metricDisplayPropertiesAttribute.DisplayMinimum, metricDisplayPropertiesAttribute.DisplayMaximum)))
                {
                  this.AddCompilerError(string.Format("Invalid display value range for \"{0}\".", metricInfoAttribute.Name));
                  valid = false;
                }

                if (valid)
                {
                  // The entry keeps the type and its attributes. CreateMetrics later creates
                  // instances from it and reads the display and range attributes back out of it.
                  var metricEntry = new MetricEntry(type, metricInfoAttribute, metricDisplayPropertiesAttribute, metricValidRangeAttribute);
                  this.AddMetric(metricInfoAttribute.Name, metricEntry);

                  var generateScalarAsChannelAttribute = type.GetCustomAttributes(typeof(GenerateScalarAsChannelAttribute), true).OfType<GenerateScalarAsChannelAttribute>().FirstOrDefault();
                  if (null != generateScalarAsChannelAttribute)
                  {
                    var scalarChannelEntry = new ScalarAsChannelEntry(metricEntry, generateScalarAsChannelAttribute.RegionMode);
                    // Scalar channels are keyed by name plus quantity, while m_compiledMetrics is
                    // keyed by name alone.
                    this.m_scalarChannels.Add(new DordaVio.DataAnalysis.QuantifiedName(metricInfoAttribute.Name, metricInfoAttribute.Quantity), scalarChannelEntry);
                  }
                }
              }
              else
              {
                if (null != metricValidRangeAttribute)
                {
                  this.AddCompilerError("MetricValidRange must be defined along with MetricInfo.");
                }
                else if (null != metricDisplayPropertiesAttribute)
                {
                  this.AddCompilerError("MetricDisplayProperties must be defined along with MetricInfo.");
                }
              }
            }
          }
          else if (type.IsSubclassOf(typeof(DordaVio.DataAnalysis.MathMetricGroup)))
          {
            // GetFields without flags returns public fields only, both instance and static.
            var fields = type.GetFields();
            if (null != fields)
            {
              for (int i = 0; i < fields.Length; i++)
              {
                var fieldInfo = fields[i];
                // Unlike the type branch above, a field declared exactly as Metric is accepted, as
                // are fields of any Metric subclass type.
                if (fieldInfo.FieldType.IsSubclassOf(typeof(DordaVio.DataAnalysis.Metric)) ||
                    (typeof(DordaVio.DataAnalysis.Metric) == fieldInfo.FieldType))
                {
                  if (ValidateOptionalAttributesPresence(typeof(DordaVio.DataAnalysis.Metric), fieldInfo.GetCustomAttributes(true).OfType<Attribute>()))
                  {
                    MetricInfoAttribute metricInfoAttribute = fieldInfo.GetCustomAttributes(typeof(MetricInfoAttribute), true).OfType<MetricInfoAttribute>().FirstOrDefault();
                    MetricValidRangeAttribute metricValidRangeAttribute = fieldInfo.GetCustomAttributes(typeof(MetricValidRangeAttribute), true).OfType<MetricValidRangeAttribute>().FirstOrDefault();
                    MetricDisplayPropertiesAttribute metricDisplayPropertiesAttribute = fieldInfo.GetCustomAttributes(typeof(MetricDisplayPropertiesAttribute), true).OfType<MetricDisplayPropertiesAttribute>().FirstOrDefault();
                    if (null != metricInfoAttribute)
                    {
                      var valid = true;
                      if ((null != metricValidRangeAttribute) && (!ValidateRangeValues(metricValidRangeAttribute.Minimum, metricValidRangeAttribute.Maximum)))
                      {
                        this.AddCompilerError(string.Format("Invalid value range for \"{0}\".", metricInfoAttribute.Name));
                        valid = false;
                      }

                      if ((null != metricDisplayPropertiesAttribute) && (!ValidateRangeValues(metricDisplayPropertiesAttribute.DisplayMinimum, metricDisplayPropertiesAttribute.DisplayMaximum)))
                      {
                        this.AddCompilerError(string.Format("Invalid display value range for \"{0}\".", metricInfoAttribute.Name));
                        valid = false;
                      }

                      if (valid)
                      {
                        // This entry records both the group type and the field, so the metric
                        // comes from that field rather than from a type of its own.
                        var metricEntry = new MetricEntry(type, fieldInfo, metricInfoAttribute, metricDisplayPropertiesAttribute, metricValidRangeAttribute);
                        this.AddMetric(metricInfoAttribute.Name, metricEntry);

                        var generateScalarAsChannelAttribute = fieldInfo.GetCustomAttributes(typeof(GenerateScalarAsChannelAttribute), true).OfType<GenerateScalarAsChannelAttribute>().FirstOrDefault();
                        if (null != generateScalarAsChannelAttribute)
                        {
                          var scalarChannelEntry = new ScalarAsChannelEntry(metricEntry, generateScalarAsChannelAttribute.RegionMode);
                          this.m_scalarChannels.Add(new DordaVio.DataAnalysis.QuantifiedName(metricInfoAttribute.Name, metricInfoAttribute.Quantity), scalarChannelEntry);
                        }
                      }
                    }
                    else
                    {
                      if (null != metricValidRangeAttribute)
                      {
                        this.AddCompilerError("MetricValidRange must be defined along with MetricInfo.");
                      }
                      else if (null != metricDisplayPropertiesAttribute)
                      {
                        this.AddCompilerError("MetricDisplayProperties must be defined along with MetricInfo.");
                      }
                    }
                  }
                }
              }
            }
          }
          else if (type.IsSubclassOf(typeof(DordaVio.DataAnalysis.MetricCreators)))
          {
            // Without FlattenHierarchy, static methods inherited from a base class are not
            // returned, so only creators declared on the type itself are found.
            var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
            if (methods != null)
            {
              for (int i = 0; i < methods.Length; i++)
              {
                var methodInfo = methods[i];
                // Metric creators are validated as metrics, so channel or event-set display
                // attributes on them are rejected.
                if (ValidateOptionalAttributesPresence(typeof(DordaVio.DataAnalysis.Metric), methodInfo.GetCustomAttributes(true).OfType<Attribute>()))
                {
                  MetricInfoAttribute metricInfoAttribute = methodInfo.GetCustomAttributes(typeof(MetricInfoAttribute), true).OfType<MetricInfoAttribute>().FirstOrDefault();
                  MetricValidRangeAttribute metricValidRangeAttribute = methodInfo.GetCustomAttributes(typeof(MetricValidRangeAttribute), true).OfType<MetricValidRangeAttribute>().FirstOrDefault();
                  MetricDisplayPropertiesAttribute metricDisplayPropertiesAttribute = methodInfo.GetCustomAttributes(typeof(MetricDisplayPropertiesAttribute), true).OfType<MetricDisplayPropertiesAttribute>().FirstOrDefault();
                  if (null != metricInfoAttribute)
                  {
                    var name = metricInfoAttribute.Name;
                    // The return type must be exactly Scalar; a method returning a Scalar subclass
                    // is reported as invalid.
                    if (methodInfo.ReturnType == typeof(Scalar))
                    {
                      var parameters = methodInfo.GetParameters();
                      // Creators take no parameters, because TestCanCreate and the metric entry
                      // invoke them with an empty argument array.
                      if (parameters.Length == 0)
                      {
                        var valid = true;
                        if ((null != metricValidRangeAttribute) && (!ValidateRangeValues(metricValidRangeAttribute.Minimum, metricValidRangeAttribute.Maximum)))
                        {
                          this.AddCompilerError(string.Format("Invalid value range for \"{0}\".", metricInfoAttribute.Name));
                          valid = false;
                        }

                        if ((null != metricDisplayPropertiesAttribute) && (!ValidateRangeValues(metricDisplayPropertiesAttribute.DisplayMinimum, metricDisplayPropertiesAttribute.DisplayMaximum)))
                        {
                          this.AddCompilerError(string.Format("Invalid display value range for \"{0}\".", metricInfoAttribute.Name));
                          valid = false;
                        }

                        if (valid)
                        {
                          var metricEntry = new MetricEntry(methodInfo, metricInfoAttribute, metricDisplayPropertiesAttribute, metricValidRangeAttribute);
                          this.AddMetric(name, metricEntry);

                          var generateScalarAsChannelAttribute = methodInfo.GetCustomAttributes(typeof(GenerateScalarAsChannelAttribute), true).OfType<GenerateScalarAsChannelAttribute>().FirstOrDefault();
                          if (null != generateScalarAsChannelAttribute)
                          {
                            var scalarChannelEntry = new ScalarAsChannelEntry(metricEntry, generateScalarAsChannelAttribute.RegionMode);
                            this.m_scalarChannels.Add(new DordaVio.DataAnalysis.QuantifiedName(metricInfoAttribute.Name, metricInfoAttribute.Quantity), scalarChannelEntry);
                          }

                          // Runs after registration, so a creator that throws here is still
                          // registered; only an error entry is added.
                          TestCanCreate("metric", name, methodInfo);
                        }
                      }
                      else
                      {
                        this.AddCompilerError(string.Format("Invalid metric \"{0}\" (MetricCreators should have no parameters).", name));
                      }
                    }
                    else
                    {
                      this.AddCompilerError(string.Format("Invalid metric \"{0}\" (return type must be Scalar).", name));
                    }
                  }
                  else
                  {
                    if (null != metricValidRangeAttribute)
                    {
                      this.AddCompilerError("MetricValidRange must be defined along with MetricInfo.");
                    }
                    else if (null != metricDisplayPropertiesAttribute)
                    {
                      this.AddCompilerError("MetricDisplayProperties must be defined along with MetricInfo.");
                    }
                  }
                }
              }
            }
          }
          else if (type.IsSubclassOf(typeof(DordaVio.DataAnalysis.ChannelCreators)))
          {
            var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
            if (methods != null)
            {
              for (int i = 0; i < methods.Length; i++)
              {
                var methodInfo = methods[i];
                // Channel creators are validated as channels, so metric range, metric display and
                // event-set display attributes are rejected.
                if (ValidateOptionalAttributesPresence(typeof(Channel), methodInfo.GetCustomAttributes(true).OfType<Attribute>()))
                {
                  ChannelInfoAttribute channelInfoAttribute = methodInfo.GetCustomAttributes(typeof(ChannelInfoAttribute), true).OfType<ChannelInfoAttribute>().FirstOrDefault();
                  ChannelDisplayPropertiesAttribute channelDisplayPropertiesAttribute = methodInfo.GetCustomAttributes(typeof(ChannelDisplayPropertiesAttribute), true).OfType<ChannelDisplayPropertiesAttribute>().FirstOrDefault();
                  if (null != channelInfoAttribute)
                  {
                    // An absent display attribute counts as valid, and a bad display range is
                    // reported before the return type or parameters are checked.
                    if ((null == channelDisplayPropertiesAttribute) || (ValidateRangeValues(channelDisplayPropertiesAttribute.DisplayMinimum, channelDisplayPropertiesAttribute.DisplayMaximum)))
                    {
                      var name = channelInfoAttribute.Name;
                      if (methodInfo.ReturnType == typeof(Channel))
                      {
                        var parameters = methodInfo.GetParameters();
                        if (parameters.Length == 0)
                        {
                          // Channel creators are keyed by the attribute's full QuantifiedName,
                          // matching the lookup CreateAdvancedMathChannel performs.
                          if (!m_compiledChannels.ContainsKey(name))
                          {
                            m_compiledChannels.Add(name, methodInfo);
                            TestCanCreate("channel", name.Name, methodInfo);
                          }
                          else
                          {
                            this.AddCompilerError(string.Format("Duplicate channel name \"{0}\".", name));
                          }
                        }
                        else
                        {
                          this.AddCompilerError(string.Format("Invalid channel \"{0}\" (ChannelCreators should have no parameters).", name.Name));
                        }
                      }
                      else
                      {
                        this.AddCompilerError(string.Format("Invalid channel \"{0}\" (return type must be Channel).", name.Name));
                      }
                    }
                    else
                    {
                      this.AddCompilerError(string.Format("Invalid display value range for \"{0}\".", channelInfoAttribute.Name.Name));
                    }
                  }
                  else
                  {
                    if (null != channelDisplayPropertiesAttribute)
                    {
                      this.AddCompilerError("ChannelDisplayProperties must be defined along with ChannelInfo.");
                    }
                  }
                }
              }
            }
          }
          else if (type.IsSubclassOf(typeof(DordaVio.DataAnalysis.EventSetCreators)))
          {
            var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
            if (methods != null)
            {
              for (int i = 0; i < methods.Length; i++)
              {
                var methodInfo = methods[i];
                // Event-set creators go through the same checks as channel creators, keyed by a
                // plain string name.
                if (ValidateOptionalAttributesPresence(typeof(EventSet), methodInfo.GetCustomAttributes(true).OfType<Attribute>()))
                {
                  EventSetInfoAttribute eventSetInfoAttribute = methodInfo.GetCustomAttributes(typeof(EventSetInfoAttribute), true).OfType<EventSetInfoAttribute>().FirstOrDefault();
                  EventSetDisplayPropertiesAttribute eventSetDisplayPropertiesAttribute = methodInfo.GetCustomAttributes(typeof(EventSetDisplayPropertiesAttribute), true).OfType<EventSetDisplayPropertiesAttribute>().FirstOrDefault();
                  if (null != eventSetInfoAttribute)
                  {
                    var name = eventSetInfoAttribute.Name;
                    if (methodInfo.ReturnType == typeof(EventSet))
                    {
                      var parameters = methodInfo.GetParameters();
                      if (parameters.Length == 0)
                      {
                        // Only the first creator with a given name is registered and tested; a
                        // later one adds a duplicate entry.
                        if (!m_compiledEventSets.ContainsKey(name))
                        {
                          m_compiledEventSets.Add(name, methodInfo);
                          TestCanCreate("event", name, methodInfo);
                        }
                        else
                        {
                          this.AddCompilerError(string.Format("Duplicate event name \"{0}\".", name));
                        }
                      }
                      else
                      {
                        this.AddCompilerError(string.Format("Invalid event \"{0}\" (EventSetCreators should have no parameters).", name));
                      }
                    }
                    else
                    {
                      this.AddCompilerError(string.Format("Invalid event \"{0}\" (return type must be EventSet).", name));
                    }
                  }
                  else
                  {
                    if (null != eventSetDisplayPropertiesAttribute)
                    {
                      this.AddCompilerError("EventSetDisplayProperties must be defined along with EventSetInfo.");
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds a message-only entry with no file or line. It needs m_compilerErrors to be non-null,
    /// which Reload guarantees before scanning.
    /// </summary>
    private void AddCompilerError(string errorText)
    {
      this.m_compilerErrors.Add(new CompilerError { ErrorText = errorText });
    }

    /// <summary>
    /// Invokes a parameterless static creator once and disposes the result. Any failure becomes an
    /// error entry built from the innermost exception's message, so a creator that throws
    /// DivideByZeroException reports that message, not the reflection wrapper's.
    /// </summary>
    private void TestCanCreate(string type, string name, MethodInfo methodInfo)
    {
      try
      {
        // The result is cast to IDisposable, so a non-null result that does not implement it
        // throws InvalidCastException, which is reported like any other failure. A null result
        // passes, because using accepts null.
        using ((IDisposable)methodInfo.Invoke(null, new object[0]))
        {
        }
      }
      catch (Exception exception)
      {
        // Reflection wraps exceptions thrown by the invoked method in TargetInvocationException,
        // so unwrapping to the last inner exception gets the creator's own message.
        while (null != exception.InnerException)
        {
          exception = exception.InnerException;
        }

        this.AddCompilerError(string.Format("Failed to create {0} \"{1}\" ({2}).", type, name, exception.Message));
      }
    }

    /// <summary>
    /// First registration wins; a second metric with the same name, from any source, only adds a
    /// duplicate entry.
    /// </summary>
    private void AddMetric(string name, MetricEntry entry)
    {
      if (!m_compiledMetrics.ContainsKey(name))
      {
        m_compiledMetrics[name] = entry;
      }
      else
      {
        this.AddCompilerError(string.Format("Duplicate metric name \"{0}\".", name));
      }
    }

    Assembly AppDomainResolveType(object sender, ResolveEventArgs e)
    {
      char[] splitIndicators = new char[] { ' ', ',' };
      var splitName = e.Name.Split(splitIndicators);
      // Splitting on a space as well as a comma means a simple name containing a space is cut at
      // that space.
      string assemblyName = splitName[0];

      Assembly retAssembly = null;
      // The first match in AppDomain order wins when several loaded assemblies share a simple
      // name.
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        splitName = assembly.FullName.Split(splitIndicators);
        string unitAssemblyName = splitName[0];
        if (unitAssemblyName == assemblyName)
        {
          retAssembly = assembly;
          break;
        }
      }

      return retAssembly;
    }

    /// <summary>
    /// Folder changes only notify listeners; Reload must be called separately to rebuild the
    /// tables.
    /// </summary>
    private void AdvancedMathFoldersChanged(object sender, EventArgs e)
    {
      this.OnAdvancedMathPropertiesChanged();
    }

    public ICollection<MathDescription> ChannelMathDescriptions
    {
      get
      {
        return m_channelMathDescriptions.Values;
      }
      set
      {
        // Every property subscription is dropped before the update, including metric and event
        // ones. They are re-established as the create methods write properties again.
        this.UnSubscribeChannelProperties();
        bool changed = false;
        var qualifiedNameList = new List<QuantifiedName>();
        foreach (var newMathToolDescription in value)
        {
          MathDescription currentMathDescription;
          // The comparison uses MathDescription's != operator, so an unchanged instance passed
          // back in raises no events.
          if (!m_channelMathDescriptions.TryGetValue(newMathToolDescription.QuantifiedName, out currentMathDescription) || (currentMathDescription != newMathToolDescription))
          {
            m_channelMathDescriptions[newMathToolDescription.QuantifiedName] = newMathToolDescription;
            changed = true;
          }

          qualifiedNameList.Add(newMathToolDescription.QuantifiedName);
        }

        qualifiedNameList.Sort();
        // ToList takes a snapshot of the keys to remove, because removing from the dictionary
        // while enumerating its Keys would throw InvalidOperationException.
        foreach (var key in m_channelMathDescriptions.Keys.Except(qualifiedNameList).ToList())
        {
          m_channelMathDescriptions.Remove(key);
          changed = true;
        }

        // Listeners are told only about real changes; re-setting identical content is silent.
        if (changed)
        {
          this.OnAdvancedMathChanged();
          this.OnAdvancedMathPropertiesChanged();
          this.OnChannelsChanged();
        }
      }
    }

    public event EventHandler ChannelsChanged;
    private void OnChannelsChanged()
    {
      this.ChannelsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same replace-and-prune logic as ChannelMathDescriptions, but keyed by the plain Name and
    /// raising EventsChanged.
    /// </summary>
    public ICollection<MathDescription> EventMathDescriptions
    {
      get
      {
        return m_eventMathDescriptions.Values;
      }
      set
      {
        this.UnSubscribeChannelProperties();
        bool changed = false;
        var nameList = new List<String>();
        foreach (var newMathToolDescription in value)
        {
          MathDescription currentMathDescription;
          // Keys come from Name, so CreateAdvancedMathEventSet and the event change handler look
          // descriptions up by that string.
          if (!m_eventMathDescriptions.TryGetValue(newMathToolDescription.Name, out currentMathDescription) || (currentMathDescription != newMathToolDescription))
          {
            m_eventMathDescriptions[newMathToolDescription.Name] = newMathToolDescription;
            changed = true;
          }

          nameList.Add(newMathToolDescription.Name);
        }

        nameList.Sort();
        foreach (var key in m_eventMathDescriptions.Keys.Except(nameList).ToList())
        {
          m_eventMathDescriptions.Remove(key);
          changed = true;
        }

        if (changed)
        {
          this.OnAdvancedMathChanged();
          this.OnAdvancedMathPropertiesChanged();
          this.OnEventsChanged();
        }
      }
    }

    public event EventHandler EventsChanged;
    private void OnEventsChanged()
    {
      this.EventsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The setter replaces the metric descriptions like the other setters. It also tracks, per
    /// name, a hash of the enabled MetricOutputChannelProperties. A changed hash, a newly enabled
    /// output channel or a newly disabled one sets metricChanged even when the description itself
    /// is unchanged. MetricsChanged fires only for description changes, while
    /// MetricOutputChannelsChanged fires for either kind.
    /// </summary>
    public ICollection<MathDescription> MetricMathDescriptions
    {
      get
      {
        return m_metricMathDescriptions.Values;
      }
      set
      {
        this.UnSubscribeChannelProperties();
        var changed = false;
        var metricChanged = false;
        var qualifiedNameList = new List<QuantifiedName>();
        foreach (var newMathToolDescription in value)
        {
          var qualifiedName = newMathToolDescription.QuantifiedName;
          MathDescription currentMathDescription;
          if (!m_metricMathDescriptions.TryGetValue(qualifiedName, out currentMathDescription) || (currentMathDescription != newMathToolDescription))
          {
            m_metricMathDescriptions[qualifiedName] = newMathToolDescription;
            changed = true;
          }

          // Hashing catches output-channel settings edited in place inside the same description
          // object, a change the != comparison above cannot see.
          MetricOutputChannelProperties metricOutputChannelProperties = GetParameterOfType<MetricOutputChannelProperties>(newMathToolDescription);
          if ((null != metricOutputChannelProperties) && (metricOutputChannelProperties.Enabled))
          {
            int metricOutputChannelPropertiesHash;
            // A missing entry, or a hash different from the stored one, both count as a change to
            // the output channels.
            if (!m_metricOutputChannelProperties.TryGetValue(qualifiedName, out metricOutputChannelPropertiesHash) ||
                (metricOutputChannelPropertiesHash != metricOutputChannelProperties.GetHashCode()))
            {
              m_metricOutputChannelProperties[qualifiedName] = metricOutputChannelProperties.GetHashCode();
              metricChanged = true;
            }
          }
          else if (m_metricOutputChannelProperties.ContainsKey(qualifiedName))
          {
            m_metricOutputChannelProperties.Remove(qualifiedName);
            metricChanged = true;
          }

          qualifiedNameList.Add(qualifiedName);
        }

        // Removed metrics also drop their output-channel hash.
        foreach (var key in m_metricMathDescriptions.Keys.Except(qualifiedNameList).ToList())
        {
          m_metricMathDescriptions.Remove(key);
          // Remove returns true only if a hash was stored, so only metrics that had an enabled
          // output channel set metricChanged.
          metricChanged |= m_metricOutputChannelProperties.Remove(key);
          changed = true;
        }

        // For example, toggling only the output-channel mode on an unchanged description raises
        // AdvancedMathChanged, AdvancedMathPropertiesChanged and MetricOutputChannelsChanged, but
        // not MetricsChanged.
        if (changed || metricChanged)
        {
          this.OnAdvancedMathChanged();
          this.OnAdvancedMathPropertiesChanged();
          if (changed)
          {
            this.OnMetricsChanged();
          }
          this.OnMetricOutputChannelsChanged();
        }
      }
    }

    public event EventHandler MetricsChanged;
    private void OnMetricsChanged()
    {
      this.MetricsChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler MetricOutputChannelsChanged;
    private void OnMetricOutputChannelsChanged()
    {
      this.MetricOutputChannelsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns null for an unknown name; the three lookups use the tables FindFunctions filled at
    /// the last Reload.
    /// </summary>
    public FunctionDetails GetChannelFunction(string name)
    {
      FunctionDetails functionDetails = null;
      m_advancedBasicChannelFunctions.TryGetValue(name, out functionDetails);
      return functionDetails;
    }

    public FunctionDetails GetEventFunction(string name)
    {
      FunctionDetails functionDetails = null;
      m_advancedBasicEventFunctions.TryGetValue(name, out functionDetails);
      return functionDetails;
    }

    public FunctionDetails GetMetricFunction(string name)
    {
      FunctionDetails functionDetails = null;
      m_advancedBasicMetricFunctions.TryGetValue(name, out functionDetails);
      return functionDetails;
    }

    /// <summary>
    /// These are lazy projections over the live tables, so enumerating them after a Reload shows
    /// the new contents. The values' names equal the keys, because FindFunctions registers each
    /// function under the attribute name it stores.
    /// </summary>
    public IEnumerable<string> ChannelFunctions
    {
      get
      {
        return m_advancedBasicChannelFunctions.Values.Select(f => f.Name);
      }
    }

    public IEnumerable<string> EventFunctions
    {
      get
      {
        return m_advancedBasicEventFunctions.Values.Select(f => f.Name);
      }
    }

    public IEnumerable<string> MetricFunctions
    {
      get
      {
        return m_advancedBasicMetricFunctions.Values.Select(f => f.Name);
      }
    }

    /// <summary>
    /// Prefers a MetricInfo attribute on the function method and falls back to its MetricFunction
    /// attribute. It returns null when neither is present. The name in the result is always the
    /// caller's metricName, not the attribute's.
    /// </summary>
    public MathMetricInformation GetMetricInformation(FunctionDetails function, QuantifiedName metricName)
    {
      MathMetricInformation found = null;

      // The inherit flag lets attributes on an overridden base method count.
      MetricInfoAttribute metricInfoAttribute = function.MethodInfo.GetCustomAttributes(typeof(MetricInfoAttribute), true).FirstOrDefault() as MetricInfoAttribute;
      if (null != metricInfoAttribute)
      {
        found = new MathMetricInformation(metricName, metricInfoAttribute.Description, metricInfoAttribute.Unit, metricInfoAttribute.UserUnits, metricInfoAttribute.DecimalPlaces);
      }
      else
      {
        MetricFunctionAttribute metricFunctionAttribute = function.MethodInfo.GetCustomAttributes(typeof(MetricFunctionAttribute), true).FirstOrDefault() as MetricFunctionAttribute;
        if (null != metricFunctionAttribute)
        {
          found = new MathMetricInformation(metricName, metricFunctionAttribute.Description, metricFunctionAttribute.Unit, metricFunctionAttribute.UserUnits, metricFunctionAttribute.DecimalPlaces);
        }
      }

      return found;
    }

    /// <summary>
    /// Only the name part of each key is returned, so two channels sharing a name but differing in
    /// quantity appear twice.
    /// </summary>
    public List<String> ExportableChannels
    {
      get
      {
        return m_channelMathDescriptions.Keys.Select(c => c.Name).ToList();
      }
    }

    public List<String> ExportableEvents
    {
      get
      {
        return m_eventMathDescriptions.Keys.ToList();
      }
    }

    public List<String> ExportableMetrics
    {
      get
      {
        return m_metricMathDescriptions.Keys.Select(m => m.Name).ToList();
      }
    }

    /// <summary>
    /// True when any description exists in any of the three tables; compiled items are never
    /// exportable.
    /// </summary>
    public bool CanExport
    {
      get
      {
        return m_channelMathDescriptions.Any() || m_eventMathDescriptions.Any() || m_metricMathDescriptions.Any();
      }
    }

    /// <summary>
    /// The helper holding library and folder settings. Save and Load also persist it.
    /// </summary>
    public AdvancedMathSettingsHelper Settings
    {
      get
      {
        return m_settingsHelper;
      }
    }

    #region ExportPart
    /// <summary>
    /// For each requested name, takes the first channel description whose Name matches and stores
    /// it under that name. Requested names with no description are skipped.
    /// </summary>
    private Dictionary<string, MathDescription> ExportChannelMathDescription(List<string> channels)
    {
      Dictionary<string, MathDescription> mathDescriptions = new Dictionary<string, MathDescription>();
      foreach (var channel in channels)
      {
        foreach (var description in m_channelMathDescriptions.Values)
        {
          if (description.Name == channel)
          {
            mathDescriptions.Add(description.Name, description);
            break;
          }
        }
      }

      return mathDescriptions;
    }

    /// <summary>
    /// Event descriptions are keyed by name already, so this is a direct lookup per requested name;
    /// unknown names are skipped.
    /// </summary>
    private Dictionary<string, MathDescription> ExportEventMathDescription(List<string> events)
    {
      Dictionary<string, MathDescription> mathDescriptions = new Dictionary<string, MathDescription>();
      foreach (var eventName in events)
      {
        if (m_eventMathDescriptions.ContainsKey(eventName))
        {
          mathDescriptions.Add(eventName, m_eventMathDescriptions[eventName]);
        }
      }

      return mathDescriptions;
    }

    /// <summary>
    /// Same first-match search as the channel export, over metric descriptions.
    /// </summary>
    private Dictionary<string, MathDescription> ExportMetricMathDescription(List<string> metrics)
    {
      Dictionary<string, MathDescription> mathDescriptions = new Dictionary<string, MathDescription>();
      foreach (var metric in metrics)
      {
        foreach (var description in m_metricMathDescriptions.Values)
        {
          if (description.Name == metric)
          {
            mathDescriptions.Add(description.Name, description);
            break;
          }
        }
      }

      return mathDescriptions;
    }

    /// <summary>
    /// Writes a binary stream: the int 1, then a count followed by that many descriptions, for
    /// channels, events and metrics in that order. Each value is a separate BinaryFormatter graph,
    /// so a reader must deserialize the same number of objects in the same order. Returns a status
    /// string; only SerializationException is turned into the failure message.
    /// </summary>
    public String ExportMathDescriptions(List<String> channels, List<String> events, List<String> metrics, string exportFile)
    {
      var result = "Successfully exported";
      Dictionary<string, MathDescription> channelDescriptions = ExportChannelMathDescription(channels);
      Dictionary<string, MathDescription> eventDescriptions = ExportEventMathDescription(events);
      Dictionary<string, MathDescription> metricDescriptions = ExportMetricMathDescription(metrics);

      // FileMode.Create truncates an existing file, so a failed export leaves a partly written
      // file in its place.
      FileStream fileStream = new FileStream(exportFile, FileMode.Create);
      BinaryFormatter binaryFormatter = new BinaryFormatter();
      // Simple assembly style records type names without version information.
      binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

      // The leading 1 marks the stream layout and is written ahead of the three sections.
      try
      {
        // Store version of the exported data (in-case a different structure is used later on)
        binaryFormatter.Serialize(fileStream, 1);

        // Channel export
        binaryFormatter.Serialize(fileStream, channelDescriptions.Count);
        foreach (var description in channelDescriptions.Values)
        {
          binaryFormatter.Serialize(fileStream, description);
        }

        // Event export
        binaryFormatter.Serialize(fileStream, eventDescriptions.Count);
        foreach (var description in eventDescriptions.Values)
        {
          binaryFormatter.Serialize(fileStream, description);
        }

        // Metric export
        binaryFormatter.Serialize(fileStream, metricDescriptions.Count);
        foreach (var description in metricDescriptions.Values)
        {
          binaryFormatter.Serialize(fileStream, description);
        }
      }
      catch (SerializationException)
      {
        result = "Export Failed";
      }

      // Close also runs after a SerializationException, because that exception is caught above.
      fileStream.Close();

      return result;
    }
    #endregion

    #region ImportPart - Public
    /// <summary>
    /// Adds every imported description, replacing any with the same key. When at least one list is
    /// non-empty, it then runs Reload and raises AdvancedMathPropertiesChanged. The descriptions
    /// are added before Reload, so their parameter summaries come from the functions registered at
    /// the previous scan.
    /// </summary>
    public void ImportMathDescriptions(List<MathDescription> channelDescriptions, List<MathDescription> eventDescriptions, List<MathDescription> metricDescriptions)
    {
      foreach (var channelDescription in channelDescriptions)
      {
        AddChannelMathDescription(channelDescription);
      }

      foreach (var eventDescription in eventDescriptions)
      {
        AddEventMathDescription(eventDescription);
      }

      foreach (var metricDescription in metricDescriptions)
      {
        AddMetricMathDescription(metricDescription);
      }

      // Reload and send properties changed event, if any changes were made
      if (channelDescriptions.Any() || eventDescriptions.Any() || metricDescriptions.Any())
      {
        // Reload keeps the descriptions and raises the five change events, so listeners see the
        // imported items.
        Reload();
        OnAdvancedMathPropertiesChanged();
      }
    }

    /// <summary>
    /// Empties all descriptions, the output-channel hashes and the helper's local settings.
    /// Compiled tables are left alone, and no change event is raised.
    /// </summary>
    public void ClearLocalSettings()
    {
      m_channelMathDescriptions.Clear();
      m_eventMathDescriptions.Clear();
      m_metricMathDescriptions.Clear();
      m_metricOutputChannelProperties.Clear();
      m_settingsHelper.ClearLocalSettings();
    }
    #endregion

    #region ImportPart - Private
    /// <summary>
    /// Replaces any description with the same QuantifiedName. It also sets the parameter summary
    /// from the currently registered channel function, or an empty list when the function name is
    /// empty or unknown. FunctionName must not be null, because its Length is read.
    /// </summary>
    private void AddChannelMathDescription(MathDescription description)
    {
      if (m_channelMathDescriptions.ContainsKey(description.QuantifiedName))
      {
        m_channelMathDescriptions.Remove(description.QuantifiedName);
      }

      List<ParameterSummary> parameterSummary = new List<ParameterSummary>();
      // An empty function name skips the lookup and keeps the empty summary.
      if (description.FunctionName.Length > 0)
      {
        var mathFunction = GetChannelFunction(description.FunctionName);
        if (mathFunction != null)
        {
          parameterSummary = mathFunction.GetParameterSummary();
        }
      }
      // The summary is assigned to the incoming object itself, so the caller's description is
      // modified as well as stored.
      description.ParameterSummary = parameterSummary;
      m_channelMathDescriptions.Add(description.QuantifiedName, description);
    }

    /// <summary>
    /// Event version of the same replace-and-summarise step, keyed by Name and using event
    /// functions.
    /// </summary>
    private void AddEventMathDescription(MathDescription description)
    {
      var name = description.Name;
      if (m_eventMathDescriptions.ContainsKey(name))
      {
        m_eventMathDescriptions.Remove(name);
      }

      List<ParameterSummary> parameterSummary = new List<ParameterSummary>();
      if (description.FunctionName.Length > 0)
      {
        var mathEventFunction = GetEventFunction(description.FunctionName);
        if (mathEventFunction != null)
        {
          parameterSummary = mathEventFunction.GetParameterSummary();
        }
      }
      description.ParameterSummary = parameterSummary;
      m_eventMathDescriptions.Add(name, description);
    }

    /// <summary>
    /// Metric version of the same step. It also refreshes the output-channel hash: it records the
    /// hash when the output channel is enabled and drops it otherwise, without raising any event.
    /// </summary>
    private void AddMetricMathDescription(MathDescription description)
    {
      var qualifiedName = description.QuantifiedName;
      if (m_metricMathDescriptions.ContainsKey(qualifiedName))
      {
        m_metricMathDescriptions.Remove(qualifiedName);
        // The hash is dropped only when a description with this key already existed; a hash left
        // from another path stays until the check below.
        if (m_metricOutputChannelProperties.ContainsKey(qualifiedName))
        {
          m_metricOutputChannelProperties.Remove(qualifiedName);
        }
      }

      List<ParameterSummary> parameterSummary = new List<ParameterSummary>();
      if (description.FunctionName.Length > 0)
      {
        var mathMetricFunction = GetMetricFunction(description.FunctionName);
        if (mathMetricFunction != null)
        {
          parameterSummary = mathMetricFunction.GetParameterSummary();
        }
      }
      description.ParameterSummary = parameterSummary;
      m_metricMathDescriptions.Add(qualifiedName, description);

      // This mirrors the tracking in MetricMathDescriptions, so a later call to that setter with
      // the same object sees no output-channel change.
      MetricOutputChannelProperties metricOutputChannelProperties = GetParameterOfType<MetricOutputChannelProperties>(description);
      if ((null != metricOutputChannelProperties) && (metricOutputChannelProperties.Enabled))
      {
        int metricOutputChannelPropertiesHash;
        if (!m_metricOutputChannelProperties.TryGetValue(qualifiedName, out metricOutputChannelPropertiesHash) ||
            (metricOutputChannelPropertiesHash != metricOutputChannelProperties.GetHashCode()))
        {
          m_metricOutputChannelProperties[qualifiedName] = metricOutputChannelProperties.GetHashCode();
        }
      }
      else if (m_metricOutputChannelProperties.ContainsKey(qualifiedName))
      {
        m_metricOutputChannelProperties.Remove(qualifiedName);
      }
    }
    #endregion

    /// <summary>
    /// Writes the version, then for each kind a count and the descriptions under 1-based keys, then
    /// lets the settings helper add its own values to the same info. For example, the third channel
    /// description is stored under "Channel3".
    /// </summary>
    public void Save(SerializationInfo info, StreamingContext context)
    {
      info.AddValue(AdvancedMathManager.ManagerVersion, AdvancedMathManager.CurrentVersion);

      info.AddValue(AdvancedMathManager.ChannelCount, m_channelMathDescriptions.Count);
      // Numbering starts at 1 because Load reads keys from 1 up to and including the count.
      int descriptionIndex = 1;
      foreach (var channelMathDescription in m_channelMathDescriptions.Values)
      {
        var descriptionKey = String.Format("{0}{1}", AdvancedMathManager.PersistChannel, descriptionIndex.ToString());
        info.AddValue(descriptionKey, channelMathDescription);
        descriptionIndex++;
      }

      info.AddValue(AdvancedMathManager.EventCount, m_eventMathDescriptions.Count);
      descriptionIndex = 1;
      foreach (var eventMathDescription in m_eventMathDescriptions.Values)
      {
        var descriptionKey = String.Format("{0}{1}", AdvancedMathManager.PersistEvent, descriptionIndex.ToString());
        info.AddValue(descriptionKey, eventMathDescription);
        descriptionIndex++;
      }

      info.AddValue(AdvancedMathManager.MetricCount, m_metricMathDescriptions.Count);
      descriptionIndex = 1;
      foreach (var metricMathDescription in m_metricMathDescriptions.Values)
      {
        var descriptionKey = String.Format("{0}{1}", AdvancedMathManager.PersistMetric, descriptionIndex.ToString());
        info.AddValue(descriptionKey, metricMathDescription);
        descriptionIndex++;
      }

      // The helper writes into the same SerializationInfo, so its keys must not collide with the
      // ones above.
      m_settingsHelper.Save(info, context);
    }

    /// <summary>
    /// Reads data written by Save. Only when the stored version equals CurrentVersion does it clear
    /// the descriptions, Reload and re-add the stored descriptions by the same 1-based keys. Any
    /// other version leaves the descriptions untouched, and the helper settings load in both cases.
    /// </summary>
    public void Load(SerializationInfo info, StreamingContext context)
    {
      var version = info.GetInt32(AdvancedMathManager.ManagerVersion);
      // A missing version key throws from GetInt32 before anything is changed.
      if (version == AdvancedMathManager.CurrentVersion)
      {
        this.m_channelMathDescriptions.Clear();
        this.m_eventMathDescriptions.Clear();
        this.m_metricMathDescriptions.Clear();

        // Reload runs before the descriptions are added, so each one gets its parameter summary
        // from freshly scanned functions. Reload's events, however, fire while the description
        // tables are still empty.
        Reload();

        // A count of zero or less skips the loop, and each kind's count is read independently of
        // the others.
        var channelDescriptionsCount = info.GetInt32(AdvancedMathManager.ChannelCount);
        if (channelDescriptionsCount > 0)
        {
          for (int channelIndex = 1; channelIndex <= channelDescriptionsCount; channelIndex++)
          {
            var channelDescriptionKey = String.Format("{0}{1}", AdvancedMathManager.PersistChannel, channelIndex.ToString());
            MathDescription channelDescription = info.GetValue(channelDescriptionKey, typeof(MathDescription)) as MathDescription;
            AddChannelMathDescription(channelDescription);
          }
        }

        var eventCount = info.GetInt32(AdvancedMathManager.EventCount);
        if (eventCount > 0)
        {
          for (int eventIndex = 1; eventIndex <= eventCount; eventIndex++)
          {
            var eventKey = String.Format("{0}{1}", AdvancedMathManager.PersistEvent, eventIndex.ToString());
            var eventDescription = info.GetValue(eventKey, typeof(MathDescription)) as MathDescription;
            AddEventMathDescription(eventDescription);
          }
        }

        var metricCount = info.GetInt32(AdvancedMathManager.MetricCount);
        if (metricCount > 0)
        {
          for (int metricIndex = 1; metricIndex <= metricCount; metricIndex++)
          {
            var metricKey = String.Format("{0}{1}", AdvancedMathManager.PersistMetric, metricIndex.ToString());
            var metricDescription = info.GetValue(metricKey, typeof(MathDescription)) as MathDescription;
            AddMetricMathDescription(metricDescription);
          }
        }
      }

      // Helper settings load after the descriptions even when the version did not match.
      m_settingsHelper.Load(info, context);
    }

    #region Sending Events
    /// <summary>
    /// Raised by Reload, by every description setter that saw a change, and through
    /// ImportMathDescriptions.
    /// </summary>
    public event EventHandler AdvancedMathChanged;
    private void OnAdvancedMathChanged()
    {
      this.AdvancedMathChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised with AdvancedMathChanged by the setters, after an import, and on a folder change from
    /// the settings helper.
    /// </summary>
    public event EventHandler AdvancedMathPropertiesChanged;
    private void OnAdvancedMathPropertiesChanged()
    {
      this.AdvancedMathPropertiesChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion
    #region Validation

    /// <summary>
    /// Each optional display or range attribute belongs to one kind: channel display to Channel,
    /// metric range and display to Metric, event-set display to EventSet. For every attribute found
    /// on the wrong kind, an error naming the kind is added and false is returned. A
    /// MetricValidRange on a channel creator, for example, fails and is reported.
    /// </summary>
    private bool ValidateOptionalAttributesPresence(Type type, IEnumerable<Attribute> attributes)
    {
      var isValid = true;

      // The three checks are independent, so one member can collect up to four errors in a single
      // call.
      if (type != typeof(Channel))
      {
        if (attributes.Where(t => t is DataAnalysis.ChannelDisplayPropertiesAttribute).Any())
        {
          AddCompilerError(string.Format("ChannelDisplayProperties can't be defined for {0}s.", type.ToString()));
          isValid = false;
        }
      }

      if (type != typeof(Metric))
      {
        if (attributes.Where(t => t is MetricValidRangeAttribute).Any())
        {
          AddCompilerError(string.Format("MetricValidRange can't be defined for {0}s.", type.ToString()));
          isValid = false;
        }

        if (attributes.Where(t => t is MetricDisplayPropertiesAttribute).Any())
        {
          AddCompilerError(string.Format("MetricDisplayProperties can't be defined for {0}s.", type.ToString()));
          isValid = false;
        }
      }

      if (type != typeof(DataAnalysis.EventSet))
      {
        if (attributes.Where(t => t is DataAnalysis.EventSetDisplayPropertiesAttribute).Any())
        {
          AddCompilerError(string.Format("EventDisplayProperties can't be defined for {0}s.", type.ToString()));
          isValid = false;
        }
      }

      return isValid;
    }

    /// <summary>
    /// A range passes only when both bounds are finite numbers and the minimum does not exceed the
    /// maximum. Minimum 10 and maximum 10 pass; minimum 10 and maximum 9, or a NaN or infinite
    /// bound, fail.
    /// </summary>
    private bool ValidateRangeValues(double minimum, double maximum)
    {
      bool valid = true;
      // NaN compares false with everything, so it is tested explicitly instead of relying on
      // minimum > maximum.
      if (double.IsNaN(maximum) || double.IsInfinity(maximum) ||
          double.IsNaN(minimum) || double.IsInfinity(minimum) ||
          (minimum > maximum))
      {
        valid = false;
      }

      return valid;
    }
    #endregion Validation

    #region Constant
    /// <summary>
    /// Load restores descriptions only when the stored version equals this value.
    /// </summary>
    private const int CurrentVersion = 1;
    /// <summary>
    /// These keys are shared by Save and Load. Changing any of them makes data saved earlier
    /// unreadable.
    /// </summary>
    private const String ManagerVersion = "Advanced Math Manager Version";
    private const String ChannelCount = "Channel count";
    private const String EventCount = "Event count";
    private const String MetricCount = "Metric count";
    /// <summary>
    /// These prefixes are combined with a 1-based index to form each description's key.
    /// </summary>
    private const String PersistChannel = "Channel";
    private const String PersistEvent = "Event";
    private const String PersistMetric = "Metric";
    #endregion Constant

    #region Fields
    #region Compiled Maths
    /// <summary>
    /// Metric entries from every scan source, keyed by name only; the first registration under a
    /// name is kept.
    /// </summary>
    private readonly Dictionary<string, MetricEntry> m_compiledMetrics = new Dictionary<string, MetricEntry>();
    /// <summary>
    /// Parameterless channel creators keyed by the QuantifiedName from ChannelInfo.
    /// </summary>
    private readonly Dictionary<QuantifiedName, MethodInfo> m_compiledChannels = new Dictionary<QuantifiedName, MethodInfo>();
    /// <summary>
    /// Parameterless event-set creators keyed by the EventSetInfo name.
    /// </summary>
    private readonly Dictionary<string, MethodInfo> m_compiledEventSets = new Dictionary<string, MethodInfo>();

    /// <summary>
    /// Channel descriptions survive Reload. They are replaced by the setter, Load, import and
    /// ClearLocalSettings.
    /// </summary>
    private readonly Dictionary<DordaVio.DataAnalysis.QuantifiedName, MathDescription> m_channelMathDescriptions = new Dictionary<DordaVio.DataAnalysis.QuantifiedName, MathDescription>();
    /// <summary>
    /// Metrics that also act as channels, with the region mode from GenerateScalarAsChannel;
    /// rebuilt on every scan.
    /// </summary>
    private readonly Dictionary<DordaVio.DataAnalysis.QuantifiedName, ScalarAsChannelEntry> m_scalarChannels = new Dictionary<QuantifiedName, ScalarAsChannelEntry>();
    /// <summary>
    /// Event descriptions keyed by the plain Name string.
    /// </summary>
    private readonly Dictionary<string, MathDescription> m_eventMathDescriptions = new Dictionary<string, MathDescription>();
    /// <summary>
    /// Metric descriptions keyed by QuantifiedName; CreateMetrics and CreateMetricOutputChannels
    /// read them on each call.
    /// </summary>
    private readonly Dictionary<DordaVio.DataAnalysis.QuantifiedName, MathDescription> m_metricMathDescriptions = new Dictionary<DordaVio.DataAnalysis.QuantifiedName, MathDescription>();
    /// <summary>
    /// Hash of each enabled MetricOutputChannelProperties. It is used only to detect changes in the
    /// metric setter; Reload does not clear it.
    /// </summary>
    private readonly Dictionary<DordaVio.DataAnalysis.QuantifiedName, int> m_metricOutputChannelProperties = new Dictionary<DordaVio.DataAnalysis.QuantifiedName, int>();

    /// <summary>
    /// Function tables map attribute names to FunctionDetails. FindFunctions fills them, and the
    /// descriptions' FunctionName values are looked up in them.
    /// </summary>
    private readonly Dictionary<String, FunctionDetails> m_advancedBasicChannelFunctions = new Dictionary<String, FunctionDetails>();
    private readonly Dictionary<String, FunctionDetails> m_advancedBasicEventFunctions = new Dictionary<String, FunctionDetails>();
    private readonly Dictionary<String, FunctionDetails> m_advancedBasicMetricFunctions = new Dictionary<String, FunctionDetails>();
    #endregion Compiled Maths

    #region Property Management
    /// <summary>
    /// Null until the first Reload, then replaced by each compile's error collection.
    /// </summary>
    private CompilerErrorCollection m_compilerErrors;
    /// <summary>
    /// Property sets this manager has subscribed to. Disposal and the description setters use them
    /// to detach the handlers.
    /// </summary>
    private readonly List<PropertySet> m_channelPropertySets = new List<PropertySet>();
    private readonly List<PropertySet> m_metricPropertySets = new List<PropertySet>();
    private readonly List<PropertySet> m_eventPropertySets = new List<PropertySet>();
    /// <summary>
    /// Created with the manager and never replaced; supplies the libraries and folders
    /// FindAdvancedMath uses.
    /// </summary>
    private readonly AdvancedMathSettingsHelper m_settingsHelper = new AdvancedMathSettingsHelper();
    #endregion Property Management

    #region Property Reacting
    /// <summary>
    /// Echo guards, true only while the manager itself writes properties, so the change handlers
    /// ignore those writes.
    /// </summary>
    private bool m_changingChannelProperties;
    private bool m_changingEventProperties;
    private bool m_changingMetricProperties;
    #endregion Property Reacting

    #region Property Names
    /// <summary>Display name for the Autoscale channel property.</summary>
    private readonly String m_channelPropertyAutoscalePropertyDisplayName;
    /// <summary>Display name for the Decimal Places channel property.</summary>
    private readonly String m_channelPropertyDecimalPlacesPropertyDisplayName;
    /// <summary>Display name for the Display Maximum channel property.</summary>
    private readonly String m_channelPropertyDisplayMaximumPropertyDisplayName;
    /// <summary>Display name for the Display Minimum channel property.</summary>
    private readonly String m_channelPropertyDisplayMinimumPropertyDisplayName;
    /// <summary>Display name for the Use Default Color channel property.</summary>
    private readonly String m_channelPropertyUseDefaultColorPropertyDisplayName;
    /// <summary>Display name for the Color channel property.</summary>
    private readonly String m_channelPropertyColorPropertyDisplayName;
    /// <summary>Display name for the Unit channel property.</summary>
    private readonly String m_channelPropertyUnitPropertyDisplayName;
    /// <summary>Display name for the User Units channel property.</summary>
    private readonly String m_channelPropertyUserUnitPropertyDisplayName;
    /// <summary>Display name for the Tag Name channel property.</summary>
    private readonly String m_channelPropertyTagNamePropertyDisplayName;
    /// <summary>Display name for the Quantity channel property.</summary>
    private readonly String m_channelPropertyQuantityPropertyDisplayName;

    /// <summary>Display name for the Quantity metric property.</summary>
    private readonly String m_metricPropertyQuantityDisplayName;
    /// <summary>Display name for the Tag Name metric property.</summary>
    private readonly String m_metricPropertyTagNameDisplayName;
    /// <summary>Display name for the Unit metric property.</summary>
    private readonly String m_metricPropertyUnitDisplayName;
    /// <summary>Display name for the User Units metric property.</summary>
    private readonly String m_metricPropertyUserUnitDisplayName;
    /// <summary>Display name for the Decimal Places metric property.</summary>
    private readonly String m_metricPropertyDecimalPlacesDisplayName;
    /// <summary>Display name for the Color metric property.</summary>
    private readonly String m_metricPropertyColorDisplayName;
    /// <summary>Display name for the Use Default Color metric property.</summary>
    private readonly String m_metricPropertyUseDefaultColorDisplayName;
    /// <summary>Display name for the Display Maximum metric property.</summary>
    private readonly String m_metricPropertyDisplayMaximumDisplayName;
    /// <summary>Display name for the Display Minimum metric property.</summary>
    private readonly String m_metricPropertyDisplayMinimumDisplayName;
    /// <summary>Display name for the Autoscale metric property.</summary>
    private readonly String m_metricPropertyAutoscaleDisplayName;
    /// <summary>Display name for the Use Valid Ranges metric property.</summary>
    private readonly String m_metricPropertyUseValidRangesDisplayName;
    /// <summary>Display name for the Valid Values Maximum metric property.</summary>
    private readonly String m_metricPropertyValidValueMaximumDisplayName;
    /// <summary>Display name for the Valid Values Minimum metric property.</summary>
    private readonly String m_metricPropertyValidValueMinimumDisplayName;
    /// <summary>Display name for the Value Colors Maximum metric property.</summary>
    private readonly String m_metricPropertyValueColorMaximumDisplayName;
    /// <summary>Display name for the Value Colors Minimum metric property.</summary>
    private readonly String m_metricPropertyValueColorMinimumDisplayName;

    /// <summary>Display name for the TagName event set property.</summary>
    private readonly String m_eventSetPropertyTagNameDisplayName;
    /// <summary>Display name for the Priority event set property.</summary>
    private readonly String m_eventSetPropertyPriorityDisplayName;
    /// <summary>Display name for the Color event set property.</summary>
    private readonly String m_eventSetPropertyColorDisplayName;
    #endregion
    #endregion Fields
  }
}
