/// <summary>
/// Seven string constants, each naming an outcome: initialization, authentication success or
/// failure, user data loaded or failed to load, and post success or failure.
/// </summary>
public class TwitterEvents{


	public const string TWITTER_INITED="twitter_inited";
	public const string AUTHENTICATION_SUCCEEDED="authentication_succeeded";
	public const string AUTHENTICATION_FAILED="authentication_failed";
	public const string USER_DATA_LOADED="user_data_loaded";
	public const string USER_DATA_FAILED_TO_LOAD="user_data_failed_to_load";
	public const string POST_SUCCEEDED="post_succeeded";
	public const string POST_FAILED="post_failed";
}
