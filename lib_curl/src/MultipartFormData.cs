using System.Collections.Generic;

/// <summary>
/// Plain collection of form fields and file entries; nothing here validates paths or names.
/// </summary>
public class MultipartFormData
{
    /// <summary>
    /// Kept apart from the file entries so fields and files can be handled separately; each list
    /// keeps insertion order.
    /// </summary>
    private List<MimeFromParameter> parameters = new List<MimeFromParameter>();
    private List<MimeFromFile> fileParameters = new List<MimeFromFile>();

    /// <summary>
    /// 获取参数
    /// </summary>
    /// <returns></returns>
    public List<MimeFromParameter> GetParameters() => this.parameters;

    /// <summary>
    /// 获取文件数据
    /// </summary>
    /// <returns></returns>
    public List<MimeFromFile> GetMimeFromFiles() => this.fileParameters;
    
    /// <summary>
    /// 添加参数
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public void appendParameter(string name, string value) => this.parameters.Add(new MimeFromParameter(name, value));

    /// <summary>
    /// 添加文件
    /// </summary>
    /// <param name="name"></param>
    /// <param name="filePath"></param>
    /// <param name="fileName"></param>
    public void appendFile(string name, string filePath, string fileName) => this.fileParameters.Add(new MimeFromFile(name, filePath, fileName));
}

/// <summary>
/// One text field of a multipart form.
/// </summary>
public class MimeFromParameter
{
    /// <summary>   
    /// key
    /// </summary>
    public string name;

    /// <summary>
    /// value
    /// </summary>
    public string value;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public MimeFromParameter(string name, string value)
    {
        this.name = name;
        this.value = value;
    }
}

/// <summary>
/// One file part: the form key, the local path to read, and the filename sent to the server.
/// </summary>
public class MimeFromFile
{
    /// <summary>
    /// 文件 key
    /// </summary>
    public string name;

    /// <summary>
    /// 本地文件路径
    /// </summary>
    public string file_path;

    /// <summary>
    /// 文件名
    /// </summary>
    public string filename;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="name"></param>
    /// <param name="file_path"></param>
    /// <param name="filename"></param>
    public MimeFromFile(string name, string file_path, string filename)
    {
        this.name = name;
        this.file_path = file_path;
        this.filename = filename;
    }
}
