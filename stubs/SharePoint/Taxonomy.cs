// Stand-in for SharePoint Server's managed metadata (can't be had here): each site's term store.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomySession
    {
        public TaxonomySession(SPSite site) { DefaultKeywordsTermStore = site.Data.TermStore; }

        public TermStore DefaultKeywordsTermStore { get; private set; }
    }

    public abstract class TaxonomyItem
    {
        /// <summary>
        /// Ids are new in every run here, while a SharePoint term store keeps its items' ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; internal set; }
    }

    public class TaxonomyItemCollection<T> : List<T> where T : TaxonomyItem
    {
        public T this[string name] { get { return Find(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); } }
    }

    public class TermStore : TaxonomyItem
    {
        public TaxonomyItemCollection<Group> Groups { get; } = new TaxonomyItemCollection<Group>();

        public Group CreateGroup(string name)
        {
            Group group = new Group { Name = name, TermStore = this };
            Groups.Add(group);
            return group;
        }
    }

    public class Group : TaxonomyItem
    {
        internal TermStore TermStore;

        public TaxonomyItemCollection<TermSet> TermSets { get; } = new TaxonomyItemCollection<TermSet>();

        public TermSet CreateTermSet(string name)
        {
            TermSet set = new TermSet { Name = name, TermStore = TermStore };
            TermSets.Add(set);
            return set;
        }
    }

    public class TermSet : TaxonomyItem
    {
        public TermStore TermStore { get; internal set; }
        public TaxonomyItemCollection<Term> Terms { get; } = new TaxonomyItemCollection<Term>();

        /// <summary>
        /// Terms are made without a language id and count at once here, while SharePoint's
        /// CreateTerm takes an LCID and changes wait for the term store's CommitAll.
        /// </summary>
        public Term CreateTerm(string name) { return Term.Add(Terms, name, this, null); }

        public TaxonomyItemCollection<Term> GetAllTerms()
        {
            TaxonomyItemCollection<Term> all = new TaxonomyItemCollection<Term>();
            Term.AddAll(Terms, all);
            return all;
        }
    }

    public class Term : TaxonomyItem
    {
        readonly List<Term> terms = new List<Term>();

        public Term Parent { get; private set; }
        public TermSet TermSet { get; private set; }
        public TermStore TermStore { get { return TermSet.TermStore; } }
        public int TermsCount { get { return terms.Count; } }
        public bool IsAvailableForTagging { get; set; } = true;

        public string GetPath() { return Parent == null ? Name : Parent.GetPath() + ";" + Name; }

        public Term CreateTerm(string name) { return Add(terms, name, TermSet, this); }

        public override string ToString() { return Name; }

        internal static Term Add(List<Term> siblings, string name, TermSet set, Term parent)
        {
            Term term = new Term { Name = name, TermSet = set, Parent = parent };
            siblings.Add(term);
            return term;
        }

        internal static void AddAll(List<Term> from, List<Term> all)
        {
            foreach (Term term in from)
            {
                all.Add(term);
                AddAll(term.terms, all);
            }
        }
    }
}
