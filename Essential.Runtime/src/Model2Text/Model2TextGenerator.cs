/*
 * Turns one model file back into Essential text through the "genTextFile" template of the
 * "Model2Text" group. The main constructor locates the model and records any failure in the errors
 * list. Execute then writes the text file only if a model was found, and ReportErrors prints
 * whatever errors were collected. Generate renders the same template to a string for a model the
 * caller passes in.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.EssentialLang;
using System.IO;
using System.Globalization;

namespace Essential.Runtime.Model2Text
{
    public class Model2TextGenerator : IGenerator
    {
        /// <summary>
        /// Stays null when locating fails or the locator returns something other than an
        /// EssentialFile, and Execute then does nothing.
        /// </summary>
        private EssentialFile model = null;
        private IOutputService log;
        private string OutputDir;
        private string InputFile;
        /// <summary>
        /// Filled only by the constructor and printed by ReportErrors.
        /// </summary>
        List<string> errors = new List<string>();

        public Model2TextGenerator(string inputFile, string outputDir, IOutputService outputService, IResourceLocator resourceLocator)
        {
            this.InputFile = inputFile;
            log = outputService;
            this.OutputDir = outputDir;
            try
            {
                // The "as" cast means a located model of another type is reported as "Model not
                // found" rather than throwing.
                model = resourceLocator.LocateModel(inputFile) as EssentialFile;
                if (model == null) errors.Add(String.Format(CultureInfo.InvariantCulture, "Model not found! {0}", inputFile));
            }
            catch(Exception e)
            {
                // A locator exception is recorded with its message instead of escaping the
                // constructor.
                errors.Add(
                    String.Format(
                        CultureInfo.InvariantCulture, 
                        "Model is not valid! {0}\n{1}", 
                        inputFile, 
                        e.Message
                    )
                );
            }
        }
        
        /// <summary>
        /// Sets none of the fields, so only Generate is meaningful on an instance built this way.
        /// </summary>
        public Model2TextGenerator()
        {
        }

        /// <summary>
        /// Works only from its argument and ignores the instance's model, paths and log.
        /// </summary>
        public String Generate(EssentialFile model)
        {
            TemplateHelper tplHelper = new TemplateHelper(null, GetType().Assembly, "Essential.Runtime.Model2Text");
            Antlr3.ST.StringTemplate st = tplHelper.GetInstaceOf("Model2Text", "genTextFile");
            st.SetAttribute("model", model);
            // The timestamp uses the local time with its offset, for example "2024.01.31 14:05:09
            // +01:00".
            st.SetAttribute("timestamp", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzzzzz", CultureInfo.InvariantCulture));
            return st.ToString();
        }

        #region IGenerator Members

        public GenerationSettings Settings
        {
            get;
            set;
        }

        public bool AreSettingsValid
        {
            get
            {
                // No settings are checked by this generator.
                return true;
            }
        }

        public void Execute()
        {
            if (model != null)
                DumpModelToText(model, OutputDir, InputFile);
        }

        public void ReportErrors()
        {
            log.ActiveSource = EOutputMessageSource.CodeGeneration;
            log.Clear();
            log.Focus();                        
            foreach (String s in errors) log.WriteLine(EOutputMessageSource.CodeGeneration, s);
        }

        private void DumpModelToText(EssentialFile model, String outputDir, String inputFile)
        {
            // The input's file name plus ".ess" goes into outputDir, so "in/sample.model" with
            // outputDir "out" becomes "out/sample.model.ess".
            string FullFileNameOutput = Path.Combine(outputDir, Path.GetFileName(inputFile) + ".ess");
            TemplateHelper tplHelper = new TemplateHelper(null, GetType().Assembly, "Essential.Runtime.Model2Text");
            Antlr3.ST.StringTemplate st = tplHelper.GetInstaceOf("Model2Text", "genTextFile");
            st.SetAttribute("model", model);
            st.SetAttribute("timestamp", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzzzzz", CultureInfo.InvariantCulture));
            TemplateHelper.ToFile(st, FullFileNameOutput);
            log.WriteLine(EOutputMessageSource.CodeGeneration, "Generated model as Essential to file {0}", FullFileNameOutput);
        }


        #endregion
    }
}
