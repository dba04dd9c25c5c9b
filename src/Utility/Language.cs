/*
 * Loads multilingual text from a database into memory and resolves keys in the current user's
 * language. LangInstance holds the shared Language: Start takes ConfigManage.LanguageConfig, keeps
 * the SystemName set beforehand, and adds a default language resolver when none is configured.
 * Building a Language queries the active languages in T_Language and pivots T_KEY_VALUE into one
 * key-to-text dictionary per language. The indexer calls the resolver on every read, so the
 * language can change from request to request, while the text stays cached until ReStart rebuilds
 * it.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Utility
{
    #region 数据字典语言实体对外代理
    public class T_Language
    {
        public string Value { get; set; }

        public string Name { get; set; }

        public LanguageStatus Status { get; set; }
    }
    #endregion

    #region 字典实例
    public class LangInstance
    {
        /// <summary>
        /// Stays null until Start has run, so Lang returns null before that.
        /// </summary>
        private static Language _Lang;

        public static LanguageConfig Conifg { get; set; }

        public static Language Lang
        {
            get
            {
                return _Lang;
            }
        }
        static LangInstance()
        {
            Conifg = new LanguageConfig();
        }
        public static void Start()
        {
            // SystemName must be set on Conifg before Start, because the rest of the configuration
            // is replaced below.
            if (string.IsNullOrWhiteSpace(Conifg.SystemName))
            {
                throw new Exception("系统名称不能为空");
            }
            var systemname = Conifg.SystemName;
            Conifg = ConfigManage.LanguageConfig;
            Conifg.SystemName = systemname;
            // The default resolver needs an HTTP request: it prefers the "Language" session value
            // and falls back to the browser's first preferred language, else to the UI culture.
            if (Conifg.GetLanguage == null)
            {
                Conifg.GetLanguage = () =>
                {
                    if (System.Web.HttpContext.Current.Session["Language"] == null || string.IsNullOrEmpty(System.Web.HttpContext.Current.Session["Language"].ToString()))
                    {
                        var userLanguages = System.Web.HttpContext.Current.Request.UserLanguages;
                        return userLanguages != null && userLanguages.Length > 0 ? userLanguages[0] : System.Globalization.CultureInfo.CurrentUICulture.Name;
                    }
                    else
                    {
                        return System.Web.HttpContext.Current.Session["Language"].ToString();
                    }
                };
            }
            _Lang = new Language(Conifg);
        }

        /// <summary>
        /// Reruns Start with the current SystemName, which reloads all text from the database.
        /// </summary>
        public static void ReStart()
        {
            LangInstance.Start();
        }

        /// <summary>
        /// config must carry a SystemName; Start then runs as the parameterless overload does.
        /// </summary>
        public static void Start(LanguageConfig config)
        {
            Conifg = config;
            LangInstance.Start();
        }
    }
    #endregion

    #region 语言名称和值
    public class LanguageNameValuePair
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
    #endregion

    #region 语言类
    public class Language
    {
        private Dictionary<string, Dictionary<string, string>> _KeyValue;

        public LanguageConfig Config { get; set; }

        /// <summary>
        /// Each read builds a new context from Config, so Config must be set before any query.
        /// </summary>
        private FluentData.IDbContext Db
        {
            get
            {
                return new FluentData.DbContext().ConnectionString(Config.ConnectionString, Config.DbProviderType);
            }
        }

        /// <summary>
        /// Example: if the active languages are EN and FR, the query selects key, EN and FR, with
        /// one row per key. Each non-key column becomes one dictionary of key to text.
        /// </summary>
        public Language(LanguageConfig config)
        {
            Config = config;
            this._KeyValue = new Dictionary<string, Dictionary<string, string>>();
            var langs = new List<string>();
            System.Data.DataTable dt = Db.Sql(string.Format(
                    @"select [key]{0}
                                                    from T_KEY_VALUE
                                                    where SYSTEM_NAME=@0
                                                    group by [KEY]", GetLangColumn(ref langs)), config.SystemName).QueryDataTable();
            Dictionary<string, string> dic;
            foreach (System.Data.DataColumn c in dt.Columns)
            {
                // The key column holds the lookup keys and is not a language.
                if (c.ColumnName.ToUpper() == "KEY")
                {
                    continue;
                }
                // Dictionaries are keyed by column name as returned. The indexer upper-cases the
                // resolved language, so a language can only be found if its T_Language value is
                // upper case.
                if (!this._KeyValue.TryGetValue(c.ColumnName, out dic))
                {
                    dic = new Dictionary<string, string>();
                    this._KeyValue.Add(c.ColumnName, dic);
                }

                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // A key seen twice keeps the last value, where Add would throw.
                    if (dic.ContainsKey(r["key"].ToString()))
                    {
                        dic[r["key"].ToString()] = r[c.ColumnName].ToString();
                    }
                    else
                    {
                        dic.Add(r["key"].ToString(), r[c.ColumnName].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// With no active language the result is empty, the query returns only the key column, and
        /// no dictionary is created.
        /// </summary>
        private string GetLangColumn(ref List<string> langs)
        {
            var strLang = string.Empty;

            var queryDt = Db.Sql(@"select * from T_Language where status='1'").QueryDataTable();

            if (queryDt != null && queryDt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow dr in queryDt.Rows)
                {
                    // Example: value EN adds ",MAX(case LANGUAGE_VALUE when 'EN' then VALUE else
                    // '' end) as 'EN'". MAX picks that language's text out of each key group, or
                    // '' if it has none.
                    strLang += string.Format(",MAX(case LANGUAGE_VALUE when '{0}' then VALUE else '' end) as '{0}'", dr["value"]);
                    langs.Add(dr["value"].ToString());
                }
            }
            return strLang;
        }

        /// <summary>
        /// Returns null, not an empty list, when no language is active.
        /// </summary>
        public List<LanguageNameValuePair> GetLanguageList()
        {
            List<LanguageNameValuePair> list = null;
            var queryDt = Db.Sql(@"select * from T_Language where status='1'").QueryDataTable();
            if (queryDt != null && queryDt.Rows.Count > 0)
            {
                list = new List<LanguageNameValuePair>();
                foreach (System.Data.DataRow dr in queryDt.Rows)
                {
                    list.Add(new LanguageNameValuePair() { Name = dr["name"].ToString(), Value = dr["value"].ToString() });
                }
            }
            return list;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the resolved language or the key is missing. The
        /// default resolver also needs a current HTTP context with a session.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return this._KeyValue[this.Config.GetLanguage.Invoke().ToUpper()][key];
            }
        }
    }
    #endregion

    #region 语言配置
    public class LanguageConfig
    {
        public string ConnectionString { get; set; }

        public FluentData.DbProviderTypes DbProviderType { get; set; }

        public System.Func<string> GetLanguage { get; set; }

        public string SystemName { get; set; }
    }
    #endregion
}
