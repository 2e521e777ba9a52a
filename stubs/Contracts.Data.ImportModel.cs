// A stand-in for the host's SDK: the import model that a connector hands to the host.
using System.Collections.Generic;

namespace Contracts.Data.ImportModel
{
    public class Attribute
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class AttributeList : List<Attribute>
    {
        public static AttributeList Create(params Attribute[] attributes)
        {
            var list = new AttributeList();
            list.AddRange(attributes);
            return list;
        }
    }

    public abstract class ImportEntity
    {
        public AttributeList Attributes { get; set; } = new AttributeList();

        /// <summary>
        /// The attribute that the host matches an existing entity by.
        /// </summary>
        public Attribute IdentifiedBy { get; private set; }

        public void IdentifyByAttribute(Attribute attribute)
        {
            IdentifiedBy = attribute;
        }
    }

    public class Company : ImportEntity
    {
        public string Name { get; set; }
        public List<Contact> StaffContacts { get; } = new List<Contact>();
    }

    public class Contact : ImportEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class Project : ImportEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ModelRoot
    {
        public List<Company> Companies { get; } = new List<Company>();
        public List<Contact> Contacts { get; } = new List<Contact>();
        public List<Project> Projects { get; } = new List<Project>();
    }
}
