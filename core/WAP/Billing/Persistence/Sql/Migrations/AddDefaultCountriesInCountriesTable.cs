/*
 * Seeds dbo.Countries with one row per country, each row holding a code and a name, and empties
 * that table on rollback. Up first builds a code-to-name dictionary. The entries come from a
 * semicolon-separated ISOCountries.csv in the bin folder under the application base directory, or
 * from the built-in isoCountriesList only when that file does not exist. Both sources use the same
 * "Name;Code" layout, so one split-and-add step fills the dictionary either way. Only after the
 * dictionary is complete is each entry turned into a literal INSERT statement and queued through
 * Sql, which runs when the migration is applied.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Collections.Generic;
    using System.IO;
    
    public partial class AddDefaultCountriesInCountriesTable : DbMigration
    {
        /// <summary>
        /// Static and computed once per AppDomain, so Up looks in "&lt;base&gt;\bin" of whatever
        /// process hosts the migration. If that host's base directory is already a bin folder, the
        /// path points one level deeper, the file is not found, and Up uses the built-in list
        /// instead.
        /// </summary>
        public static readonly string WebAppBinPath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin");
        
        /// <summary>
        /// The dictionary is filled before any Sql call. A malformed line or a repeated code
        /// therefore throws before a single INSERT has been queued, so the migration fails as a
        /// whole rather than leaving some inserts recorded.
        /// </summary>
        public override void Up()
        {
            // {0} receives the country code and {1} the name. Both land inside single-quoted
            // literals, so each value must have its quotes doubled before formatting, as the
            // insert loop does.
            var sqlQueryString = "INSERT INTO [dbo].[Countries] ([Code],[Name]) VALUES ('{0}','{1}')";
            
            // Keyed by country code, so each code may appear only once. Add throws
            // ArgumentException on a repeated code, which aborts the migration instead of silently
            // keeping one of the names.
            var countriesDictionary = new Dictionary<string, string>();
            // Path.Combine only joins the strings; whether the file is there is checked in the
            // next step.
            var isoCountriesFilepath = Path.Combine(WebAppBinPath, "ISOCountries.csv");

            // The file wins whenever it exists, even if it is empty. An empty file leaves the
            // dictionary empty, so no rows are inserted. The built-in list is used only when the
            // file is absent.
            if (File.Exists(isoCountriesFilepath))
            {
                // File.OpenRead opens the file read-only, and disposing the reader at the end of
                // the using block also closes the stream. The reader honours a byte-order mark and
                // otherwise decodes as UTF-8, so accented names read correctly only from a UTF-8
                // or BOM-marked file.
                using (StreamReader reader = new StreamReader(File.OpenRead(isoCountriesFilepath)))
                {
                    // Reads line by line until the stream is exhausted, with no header skipping. A
                    // header line such as "Name;Code" would be inserted as a country with code
                    // "Code".
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // ReadLine returns null only at end of stream, which the loop condition
                        // already excludes, so this check does not filter out blank lines. An
                        // empty line still reaches the split below.
                        if (line != null)
                        {
                            // A line with no semicolon, including an empty line, yields a
                            // one-element array. values[1] then throws IndexOutOfRangeException
                            // and the migration fails. Any fields after the second are ignored.
                            var values = line.Split(';');
                            // The second field becomes the key (the code) and the first becomes
                            // the value (the name). For example, "Albania;AL" stores key "AL" with
                            // value "Albania". Nothing is trimmed, so spaces around either field
                            // are kept in the inserted row.
                            countriesDictionary.Add(values[1], values[0]);
                        }
                    }
                }
            }
            else
            {
                // The embedded fallback has the same layout as the file, so each entry goes
                // through an identical split and Add.
                foreach (string s in isoCountriesList)
                {
                    // Skips null entries only; an empty string would still pass this check and
                    // then fail at values[1].
                    if (s != null)
                    {
                        var values = s.Split(';');
                        // Only semicolons split an entry, so names that contain commas stay whole.
                        // For example, "Congo, Republic of the;CG" stores key "CG" with value
                        // "Congo, Republic of the".
                        countriesDictionary.Add(values[1], values[0]);
                    }
                }
            }

            // Each dictionary entry becomes its own INSERT statement. The order in which entries
            // are enumerated does not change the resulting table contents.
            foreach (KeyValuePair<string, string> element in countriesDictionary)
            {
                // Doubling single quotes keeps names with apostrophes inside the T-SQL literal.
                // For example, "Côte D'Ivoire;CI" becomes VALUES ('CI','Côte D''Ivoire'), which
                // SQL Server stores as Côte D'Ivoire. Without this step the apostrophe would end
                // the literal early and the statement would fail.
                var countryInsertQuery = string.Format(sqlQueryString, element.Key.Replace("'", "''"), element.Value.Replace("'", "''"));
                // Sql only records the statement among the migration's operations. The statements
                // execute against the database, in the order they were queued, when the migration
                // is applied.
                Sql(countryInsertQuery);
            }
        }
        
        /// <summary>
        /// Reverses Up by deleting every row of dbo.Countries, including rows added after this
        /// migration ran, not only the ones Up inserted.
        /// </summary>
        public override void Down()
        {
            var deleteCountriesQuery = "DELETE FROM [dbo].[Countries]";
            Sql(deleteCountriesQuery);
        }

        /// <summary>
        /// Fallback data in "Name;Code" form, read by Up only when ISOCountries.csv is absent. As
        /// an instance field initializer, it is populated before the constructor body runs, so it
        /// is ready by the time the framework calls Up. Parenthetical notes such as "(UK)" in
        /// "Anguilla (UK)" are part of the name and are inserted as written.
        /// </summary>
        public string[] isoCountriesList = { "Afghanistan;AF",
                                                "Aland Islands;AX",
                                                "Albania;AL",
                                                "Algeria;DZ",
                                                "American Samoa (US);AS",
                                                "Andorra;AD",
                                                "Angola;AO",
                                                "Anguilla (UK);AI",
                                                "Antarctica;AQ",
                                                "Antigua and Barbuda;AG",
                                                "Argentina;AR",
                                                "Armenia;AM",
                                                "Aruba;AW",
                                                "Australia;AU",
                                                "Austria;AT",
                                                "Azerbaijan;AZ",
                                                "Bahamas;BS",
                                                "Bahrain;BH",
                                                "Bangladesh;BD",
                                                "Barbados;BB",
                                                "Belarus;BY",
                                                "Belgium;BE",
                                                "Belize;BZ",
                                                "Benin;BJ",
                                                "Bermuda (UK);BM",
                                                "Bhutan;BT",
                                                "Bolivia;BO",
                                                "Bonaire, Sint Eustatius and Saba;BQ",
                                                "Bosnia and Herzegovina;BA",
                                                "Botswana;BW",
                                                "Bouvet Island;BV",
                                                "Brazil;BR",
                                                "British Indian Ocean Territory;IO",
                                                "British Virgin Islands (UK);VG",
                                                "Brunei Darussalam;BN",
                                                "Bulgaria;BG",
                                                "Burkina Faso;BF",
                                                "Burundi;BI",
                                                "Cambodia;KH",
                                                "Cameroon;CM",
                                                "Canada;CA",
                                                "Cape Verde;CV",
                                                "Cayman Islands (UK);KY",
                                                "Central African Republic;CF",
                                                "Chad;TD",
                                                "Chile;CL",
                                                "China;CN",
                                                "Christmas Island (AU);CX",
                                                "Cocos (Keeling) Islands (AU);CC",
                                                "Colombia;CO",
                                                "Comoros;KM",
                                                "Congo, Democratic Republic of the;CD",
                                                "Congo, Republic of the;CG",
                                                "Cook Islands (NZ);CK",
                                                "Costa Rica;CR",
                                                "Côte D'Ivoire;CI",
                                                "Croatia;HR",
                                                "Cuba;CU",
                                                "Curaçao;CW",
                                                "Cyprus;CY",
                                                "Czech Republic;CZ",
                                                "Denmark;DK",
                                                "Djibouti;DJ",
                                                "Dominica;DM",
                                                "Dominican Republic;DO",
                                                "Ecuador;EC",
                                                "Egypt;EG",
                                                "El Salvador;SV",
                                                "Equatorial Guinea;GQ",
                                                "Eritrea;ER",
                                                "Estonia;EE",
                                                "Ethiopia;ET",
                                                "Falkland Islands (UK);FK",
                                                "Faroe Islands (DK);FO",
                                                "Fiji;FJ",
                                                "Finland;FI",
                                                "France;FR",
                                                "French Guiana (FR);GF",
                                                "French Polynesia (FR);PF",
                                                "French Southern Territories;TF",
                                                "Gabon;GA",
                                                "Gambia;GM",
                                                "Georgia;GE",
                                                "Germany;DE",
                                                "Ghana;GH",
                                                "Gibraltar (UK);GI",
                                                "Greece;GR",
                                                "Greenland (DK);GL",
                                                "Grenada;GD",
                                                "Guadeloupe (FR);GP",
                                                "Guam (US);GU",
                                                "Guatemala;GT",
                                                "Guernsey;GG",
                                                "Guinea;GN",
                                                "Guinea-Bissau;GW",
                                                "Guyana;GY",
                                                "Haiti;HT",
                                                "Heard Island and McDonald Islands;HM",
                                                "Holy See (Vatican City);VA",
                                                "Honduras;HN",
                                                "Hong Kong (CN);HK",
                                                "Hungary;HU",
                                                "Iceland;IS",
                                                "India;IN",
                                                "Indonesia;ID",
                                                "Iran;IR",
                                                "Iraq;IQ",
                                                "Ireland;IE",
                                                "Isle of Man;IM",
                                                "Israel;IL",
                                                "Italy;IT",
                                                "Jamaica;JM",
                                                "Japan;JP",
                                                "Jersey;JE",
                                                "Jordan;JO",
                                                "Kazakhstan;KZ",
                                                "Kenya;KE",
                                                "Kiribati;KI",
                                                "Korea, Democratic People's Republic (North);KP",
                                                "Korea, Republic of (South);KR",
                                                "Kuwait;KW",
                                                "Kyrgyzstan;KG",
                                                "Laos;LA",
                                                "Latvia;LV",
                                                "Lebanon;LB",
                                                "Lesotho;LS",
                                                "Liberia;LR",
                                                "Libya;LY",
                                                "Liechtenstein;LI",
                                                "Lithuania;LT",
                                                "Luxembourg;LU",
                                                "Macau (CN);MO",
                                                "Macedonia;MK",
                                                "Madagascar;MG",
                                                "Malawi;MW",
                                                "Malaysia;MY",
                                                "Maldives;MV",
                                                "Mali;ML",
                                                "Malta;MT",
                                                "Marshall Islands;MH",
                                                "Martinique (FR);MQ",
                                                "Mauritania;MR",
                                                "Mauritius;MU",
                                                "Mayotte (FR);YT",
                                                "Mexico;MX",
                                                "Micronesia, Federated States of;FM",
                                                "Moldova Republic of;MD",
                                                "Monaco;MC",
                                                "Mongolia;MN",
                                                "Montenegro;ME",
                                                "Montserrat (UK);MS",
                                                "Morocco;MA",
                                                "Mozambique;MZ",
                                                "Myanmar;MM",
                                                "Namibia;NA",
                                                "Nauru;NR",
                                                "Nepal;NP",
                                                "Netherlands;NL",
                                                "New Caledonia (FR);NC",
                                                "New Zealand;NZ",
                                                "Nicaragua;NI",
                                                "Niger;NE",
                                                "Nigeria;NG",
                                                "Niue;NU",
                                                "Norfolk Island (AU);NF",
                                                "Northern Mariana Islands (US);MP",
                                                "Norway;NO",
                                                "Oman;OM",
                                                "Pakistan;PK",
                                                "Palau;PW",
                                                "Palestinian Territories;PS",
                                                "Panama;PA",
                                                "Papua New Guinea;PG",
                                                "Paraguay;PY",
                                                "Peru;PE",
                                                "Philippines;PH",
                                                "Pitcairn Islands (UK);PN",
                                                "Poland;PL",
                                                "Portugal;PT",
                                                "Puerto Rico (US);PR",
                                                "Qatar;QA",
                                                "Reunion (FR);RE",
                                                "Romania;RO",
                                                "Russia;RU",
                                                "Rwanda;RW",
                                                "Saint Barthelemy;BL",
                                                "Saint Helena (UK);SH",
                                                "Saint Kitts and Nevis;KN",
                                                "Saint Lucia;LC",
                                                "Saint Martin (French Part);MF",
                                                "Saint Pierre & Miquelon (FR);PM",
                                                "Saint Vincent and the Grenadines;VC",
                                                "Samoa;WS",
                                                "San Marino;SM",
                                                "Sao Tome and Principe;ST",
                                                "Saudi Arabia;SA",
                                                "Senegal;SN",
                                                "Serbia;RS",
                                                "Seychelles;SC",
                                                "Sierra Leone;SL",
                                                "Singapore;SG",
                                                "Sint Maarten (Dutch Part);SX",
                                                "Slovakia;SK",
                                                "Slovenia;SI",
                                                "Solomon Islands;SB",
                                                "Somalia;SO",
                                                "South Africa;ZA",
                                                "South Georgia & South Sandwich Islands (UK);GS",
                                                "South Sudan;SS",
                                                "Spain;ES",
                                                "Sri Lanka;LK",
                                                "Sudan;SD",
                                                "Suriname;SR",
                                                "Svalbard and Jan Mayen;SJ",
                                                "Swaziland;SZ",
                                                "Sweden;SE",
                                                "Switzerland;CH",
                                                "Syria;SY",
                                                "Taiwan;TW",
                                                "Tajikistan;TJ",
                                                "Tanzania;TZ",
                                                "Thailand;TH",
                                                "Timor-Leste;TL",
                                                "Togo;TG",
                                                "Tokelau;TK",
                                                "Tonga;TO",
                                                "Trinidad and Tobago;TT",
                                                "Tunisia;TN",
                                                "Turkey;TR",
                                                "Turkmenistan;TM",
                                                "Turks and Caicos Islands (UK);TC",
                                                "Tuvalu;TV",
                                                "Uganda;UG",
                                                "Ukraine;UA",
                                                "United Arab Emirates;AE",
                                                "United Kingdom;GB",
                                                "United States;US",
                                                "United States Minor Outlying Islands;UM",
                                                "Uruguay;UY",
                                                "Uzbekistan;UZ",
                                                "Vanuatu;VU",
                                                "Venezuela;VE",
                                                "Vietnam;VN",
                                                "Virgin Islands (US);VI",
                                                "Wallis and Futuna (FR);WF",
                                                "Western Sahara;EH",
                                                "Yemen;YE",
                                                "Zambia;ZM",
                                                "Zimbabwe;ZW"};
    }
}
