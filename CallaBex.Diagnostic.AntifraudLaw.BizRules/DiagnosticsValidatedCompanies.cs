/*
 * Keeps a validated flag per company in a dictionary that is loaded once, when the class is first
 * used, from ValidatedCompanies.json; every ValidateCompany call rewrites the whole file. The path
 * is relative, so it resolves against the process's current directory rather than the assembly's
 * folder.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules
{
    public static class DiagnosticsValidatedCompanies
    {
        private static string dataFilePath = ".\\ValidatedCompanies.json";
        /// <summary>
        /// Starts empty when the file is absent; keys are compared case-sensitively, and a null id
        /// throws in both public methods.
        /// </summary>
        private static Dictionary<string, bool> companyValidations = GetValidatedCompanies();

        private static Dictionary<string, bool> GetValidatedCompanies()
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            if (File.Exists(dataFilePath))
            {
                result = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(dataFilePath));
            }
            return result;
        }

        private static void SaveValidatedCompanies()
        {
            string json = JsonConvert.SerializeObject(companyValidations);
            File.WriteAllText(dataFilePath, json);
        }

        /// <summary>
        /// A company with no entry counts as not validated.
        /// </summary>
        public static bool IsCompanyValidated(string company_ID)
        {
            // Si ya tenemos la validacion la comprobamos
            if (companyValidations.ContainsKey(company_ID))
            {
                return companyValidations[company_ID];
            }
            return false;
        }

        /// <summary>
        /// Only ever sets the flag to true, and saves the file after each call.
        /// </summary>
        public static void ValidateCompany(string company_ID)
        {
            // Actualizamos el diccionario
            if (companyValidations.ContainsKey(company_ID))
            {
                companyValidations[company_ID] = true;
            }
            else
            {
                companyValidations.Add(company_ID, true);
            }
            // Guardamos el resultado
            SaveValidatedCompanies();
        }
    }
}
