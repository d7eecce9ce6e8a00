using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Base Interface of all Objects that are configured in some system. This can be a symbolic name, a message ID, ...
    /// </summary>
    public interface IConfiguredObject : IConfiguredEvent, ISerializable, IDisposable
    {
        /// <summary>
        /// Retrieves the name of the configuration object as it shall be persisted
        /// </summary>
        /// <returns></returns>
        string GetPersistentString();

        /// <summary>
        /// Retrieves the name of the configuration object as it shall be displayed
        /// </summary>
        string GetNameForDisplay(NameDisplayType displayType);

        /// <summary>
        /// Retrieves the first line of the tooltip of this configured item
        /// </summary>
        string GetFirstTooltipLine();

        /// <summary>
        /// Retrieves the second line of the tooltip of this configured item
        /// </summary>
        string GetSecondTooltipLine();

        /// <summary>
        /// Retrieves the third line of the tooltip of this configured item
        /// </summary>
        string GetThirdTooltipLine();

        /// <summary>
        /// Gets the name of this object as it should be displayed, but with a restriction in horizontal space
        /// </summary>
        /// <param name="displayType">Defines, which parts of the name shall be used for display</param>
        /// <param name="graphics">The graphics context, to be used to determine the needed space for the object</param>
        /// <param name="font">The font, that would be used to draw the object if maxWidth would not be restricted</param>
        /// <param name="maxWidth">The maximum width of the name, which shall be used for display</param>
        string GetShortenedNameForDisplay(NameDisplayType displayType, Graphics graphics, Font font, int maxWidth);

        /// <summary>
        /// Gets the name of this object as it should be displayed, but with a restriction in horizontal space
        /// </summary>
        /// <param name="displayType">Defines, which parts of the name shall be used for display</param>
        /// <param name="graphics">The graphics context, to be used to determine the needed space for the object</param>
        /// <param name="font">The font, that would be used to draw the object if maxWidth would not be restricted</param>
        /// <param name="maxWidth">The maximum width of the name, which shall be used for display</param>
        /// <param name="additionalText">Additional text that may need space</param>
        string GetShortenedNameForDisplay(NameDisplayType displayType, Graphics graphics, Font font, int maxWidth, string additionalText);

        /// <summary>
        /// Configuration Object Changed Event
        /// </summary>
        event EventHandler<ConfiguredObjectChangedEventArgs> ConfiguredObjectChanged;

        /// <summary>
        /// Check whether database objects referenced by item are still available. 
        /// </summary>
        /// <returns></returns>
        DBChangeResult CheckDBConnection();

        /// <summary>
        /// Retrieve information about a database resolution failure
        /// </summary>
        DBFailureReason DBConnectionFailure
        {
            // None (0) means the item resolved; any other value explains why it did not.
            get;
        }

        /// <summary>
        /// Set the database context object to be used by this item.
        /// </summary>
        /// <value>The context.</value>
        IDataBaseContext Context
        {
            // Write-only; items are given the context to resolve against and cannot be asked for
            // it.
            set;
        }

        /// <summary>
        /// Checks whether the other configured object is equal to this one.
        /// </summary>
        /// <param name="other">The other configured object to be checked for equality</param>
        /// <returns><b>true</b> if the other object is equal; <b>false</b> if not</returns>
        bool Equals(IConfiguredEvent other);

        /// <summary>
        /// Gets the name of the configured object
        /// </summary>
        /// <returns></returns>
        string GetObjectName();

        /// <summary>
        /// Sets the name of the configured object. The object may be ignored if it does not support setting the name.
        /// </summary>
        /// <param name="newName">The new name of the configured object</param>
        void SetObjectName(string newName);

        /// <summary>
        /// Gets the configured object's type name
        /// </summary>
        /// <returns>configured object's type name</returns>
        string GetItemTypeName();

        /// <summary>
        /// Gets the configured object's type for name display
        /// </summary>
        /// <returns></returns>
        ObjectTypeForNameDisplay NameDisplayObjectType
        {
            // Selects which name display rules apply to this object.
            get;
        }
    }

    /// <summary>
    /// This function return type describes the reaction of a configured object to the request, if its data is contained in the currently opened database.
    /// </summary>
    public enum DBChangeResult
    {
        /// <summary>
        /// The database hasn't changed, the request couldn't be answered.
        /// </summary>
        NoChange,
        /// <summary>
        /// The database was affected and the configured object changed the corresponding data.
        /// </summary>
        Changed,
        /// <summary>
        /// The requested data wasn't found in the database.
        /// </summary>
        NotFound,
        /// <summary>
        /// Specifies that the FQN of the object has changed, although it could still be found in the database. 
        /// </summary>
        DefaultDisplayNameChanged
    };

    /// <summary>
    /// This describes the reason of a configured item failing to resolve.
    /// </summary>
    public enum DBFailureReason
    {
        /// <summary>
        /// No failure
        /// </summary>
        None = 0,
        /// <summary>
        /// There is no such item in the database
        /// </summary>
        DoesNotExist = 1,
        /// <summary>
        /// The reference to the item is ambiguous
        /// </summary>
        AmbiguousDefinition = 2,
        /// <summary>
        /// The index is out of range
        /// </summary>
        IndexOutOfRange
    };

    /// <summary>
    /// Event Interface of all Objects that are configured in some system (typically in the Configuration of Simulation Setup panes). This can be a symbolic name, a message ID, ...
    /// </summary>
    public interface IConfiguredEvent : ISerializable, IDisposable
    {
        /// <summary>
        /// Get the configured object data symbolically
        /// </summary>
        /// <returns></returns>
        SymbolSelectionItem GetSymbolicData();
    }
}
