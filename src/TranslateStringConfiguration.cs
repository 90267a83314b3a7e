using Object = System.Object;

//Для идентификации еще и строк.
[System.Serializable]
public class TranslateStringConfiguration: BaseIdClass {

	public string table_name;
	public string row_name;
	public string ru_RU;
	public string en_US;
}
