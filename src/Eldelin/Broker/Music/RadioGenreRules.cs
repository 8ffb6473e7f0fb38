/*
 * Loads genre classification rules from a CSV, either from a URL given by a setting or from a
 * bundled resource, and answers membership queries for four groups: broad, holiday, stratified and
 * direct-only. The sets start empty and only LoadCsv fills them, so Init has to finish before the
 * Is methods and enumerations return anything. Each CSV row names a genre and carries one
 * true-or-false column per group, so one genre can sit in several groups.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Base;

namespace Eldelin.Broker.Music
{
    class RadioGenreRules
    {
        private readonly HashSet<LibraryGenre> _directonly = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _broad = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _holiday = new HashSet<LibraryGenre>();
        private readonly HashSet<LibraryGenre> _stratified = new HashSet<LibraryGenre>();

        private const string _genre_csv_url
           = "https://sheets.example/genres/export?format=csv&sheet=genres";

       
        /// <summary>
        /// The remote setting takes precedence over the local file. A non-200 response returns
        /// without loading, and a missing resource only logs, so in both cases the sets stay as
        /// they were, empty on a first call.
        /// </summary>
        public async Task Init(Library library)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            if (Bits.Get("zalsabex.broker.radio_v2.genre_rules_csv_url").GetString() is { } csvUrl) // overwrite local file with a remote URL
            {
                Debug.WriteTrace(string.Format("[radio/genrerules] loading genre rules from {0}", csvUrl));
                using (var hres = await EasyHttp.QueryAsync(System.Net.Http.HttpMethod.Get, new EasyHttp.Params() { Url = csvUrl }, cancellationTokenSource.Token))
                {
                    if (hres.StatusCode != 200)
                    {
                        Debug.WriteWarning("[radio/genrerules] failed to get {0}: {1}", csvUrl, hres.StatusCode);            
                        return;
                    }
                    
                    LoadCsv(await hres.GetStringAsync(), library);
                }
            }
            else if (Utils.PathForResource("genrerules.csv") is { } csv)
            {
                Debug.WriteTrace(string.Format("[radio/genrerules] loading genre rules from {0}", csv));
                string str = File.ReadAllText(csv);
                LoadCsv(str, library);
            }
            else
            {
                Debug.WriteError("[radio/genrerules] couldn't find genre rules. proceeding without them");
            }
        }

        /// <summary>
        /// Rows add to the existing sets without clearing them, so loading twice merges both files.
        /// </summary>
        private void LoadCsv(string csv, Library library) 
        {
            int lineno = 0;
            foreach (var csvrow in CSVParser.Parse(new StringReader(csv)))
            {
                if (++lineno == 1) // header row
                    continue;

                // Rows with fewer than six columns are skipped without a log; column 1 is never
                // read.
                if (csvrow.Length < 6)
                {
                    continue;
                }

                var name = csvrow[0].Trim();
                // A flag is set only when the trimmed cell reads true in any letter case; "yes",
                // "1" or an empty cell count as false.
                bool broad = csvrow[2].Trim().ToLowerInvariant() == "true";
                bool holiday = csvrow[3].Trim().ToLowerInvariant() == "true";
                bool stratified = csvrow[4].Trim().ToLowerInvariant() == "true";
                bool directonly = csvrow[5].Trim().ToLowerInvariant() == "true";

                // Names are resolved through the library, so a genre the library does not know is
                // logged and left out of every group.
                var genre = library.GetGenre(name);
                if (genre == null)
                {
                    Debug.WriteWarning(string.Format("[radio/genrerules] genre not found: {0}", name));
                    continue;
                }

                if (broad) _broad.Add(genre);
                if (holiday) _holiday.Add(genre);
                if (stratified) _stratified.Add(genre);
                if (directonly) _directonly.Add(genre);
                
            }
           
        }
        
        public bool IsBroad(LibraryGenre g)
        {
            return _broad.Contains(g);
        }

        public bool IsHoliday(LibraryGenre g)
        {
            return _holiday.Contains(g);
        }

        public bool IsStratified(LibraryGenre g)
        {
            return _stratified.Contains(g);
        }

        public bool IsDirectOnly(LibraryGenre g)
        {
            return _directonly.Contains(g);
        }

        /// <summary>
        /// These return the live sets rather than copies, so a later load shows up in them.
        /// </summary>
        public IEnumerable<LibraryGenre> DirectOnly
        {
            get { return _directonly; }
        }

        public IEnumerable<LibraryGenre> Broad
        {
            get { return _broad; }
        }

        public IEnumerable<LibraryGenre> Holiday
        {
            get { return _holiday; }
        }

        public IEnumerable<LibraryGenre> Stratified
        {
            get { return _stratified; }
        }    
    }   
}
