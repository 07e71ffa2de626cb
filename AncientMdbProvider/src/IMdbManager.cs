/*
 * Contract for creating, checking, reading, replacing and clearing the stored setup.
 */
namespace AncientMdbProvider;

public interface IMdbManager
{
    void CreateOrUpdateDbTable();
    bool IsEmpty();

    string ReadRow();

    void Save2Db(string setupData);

    void ClearRows();
}
