using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Antlr3.ST;

using Essential.Core;
using Essential.Core.Services;
using Essential.Model.EssentialLang;

namespace Essential.Runtime.Model2Xml
{
    /// <summary>
    /// This generator takes a model as input and dumps out the Model as an XML file.
    /// </summary>
    public class Model2XmlGenerator : IGenerator
    {
        #region private fields

        private readonly EssentialFile model;
        private readonly IOutputService log;
        private readonly string OutputDir;
        private readonly string InputFile;
        private List<string> errors = new List<string>();

        #endregion private fields

        #region construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Model2XmlGenerator"/> class.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputDir">The output dir.</param>
        /// <param name="outputService">The output service.</param>
        /// <param name="resourceLocator">The resource locator.</param>
        public Model2XmlGenerator(string inputFile, string outputDir, IOutputService outputService, IResourceLocator resourceLocator)
        {
            InputFile = inputFile;
            log = outputService;
            OutputDir = outputDir;

            // The constructor never throws for a bad model. Lookup failures and exceptions are
            // added to errors for ReportErrors, and model stays null.
            try
            {
                // The as cast turns a located model of any other type into null, so it is reported
                // as not found.
                model = resourceLocator.LocateModel(inputFile) as EssentialFile;
                if (model == null)
                {
                    errors.Add(string.Format(CultureInfo.InvariantCulture, "Model not found! {0}", inputFile));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the stack trace is dropped.
                errors.Add(string.Format(CultureInfo.InvariantCulture, "Model is not valid! {0}\n{1}", inputFile, ex.Message));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Model2XmlGenerator"/> class.
        /// </summary>
        public Model2XmlGenerator()
        {
        }

        #endregion construction

        #region public properties and methods

        /// <summary>
        /// Genereates the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public string Generate(EssentialFile model)
        {
            // Builds the same template as DumpModelToXml but returns the text instead of writing a
            // file. Keep both in step if the template name or its attributes change.
            TemplateHelper hlp = new TemplateHelper(null, GetType().Assembly, "Essential.Runtime.Model2Xml");
            StringTemplate tmpl = hlp.GetInstaceOf("Model2Xml", "genXmlFile");
            tmpl.SetAttribute("model", model);
            // With the invariant culture the separators stay fixed, and zzzzzz gives a signed hour
            // and minute offset such as +02:00.
            tmpl.SetAttribute("timestamp", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzzzzz", CultureInfo.InvariantCulture));
            return tmpl.ToString();
        }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public GenerationSettings Settings { get; set; }

        /// <summary>
        /// Gets a value indicating whether [are settings valid].
        /// </summary>
        /// <value><c>true</c> if [are settings valid]; otherwise, <c>false</c>.</value>
        public bool AreSettingsValid { get { return true; } }

        /// <summary>
        /// Executes this generator.
        /// </summary>
        public void Execute()
        {
            // When construction failed, or the parameterless constructor was used, model is null
            // and nothing is written. The reasons are only visible through ReportErrors.
            if (model != null)
            {
                DumpModelToXml(model, OutputDir, InputFile);
            }
        }

        /// <summary>
        /// Reports the errors.
        /// </summary>
        public void ReportErrors()
        {
            // The pane is switched to COE and cleared before writing, so each report replaces the
            // previous one. With no errors it is left empty.
            log.ActiveSource = EOutputMessageSource.COE;
            log.Clear();
            log.Focus();
            foreach (string error in errors)
            {
                log.WriteLine(EOutputMessageSource.COE, error);
            }
        }

        #endregion public properties and methods

        #region private methods

        /// <summary>
        /// Dumps the model to XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="outputDir">The output dir.</param>
        /// <param name="inputFile">The input file.</param>
        private void DumpModelToXml(EssentialFile model, string outputDir, string inputFile)
        {
            // Any directory part of inputFile is dropped and .xml is appended after the existing
            // extension, e.g. "orders.ess" becomes "orders.ess.xml".
            var xmlFile = Path.Combine(outputDir, Path.GetFileName(inputFile) + ".xml");

            var hlp = new TemplateHelper(null, GetType().Assembly, "Essential.Runtime.Model2Xml");
            StringTemplate tmpl = hlp.GetInstaceOf("Model2Xml", "genXmlFile");
            tmpl.SetAttribute("model", model);
            tmpl.SetAttribute("timestamp", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzzzzz", CultureInfo.InvariantCulture));
            TemplateHelper.ToFile(tmpl, xmlFile);
            this.log.WriteLine(EOutputMessageSource.COE, "Generated model as XML to file {0}", xmlFile);
        }

        #endregion private methods
    }
}
