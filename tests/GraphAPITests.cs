using System;
using MediaAPI;
using Xunit;

namespace MediaControlTests
{
	/// <summary>
	/// GraphAPI's rules that need no COM: its stream tables and the selections made over them, as the
	/// properties see them once AnalyseStreams has filled the tables.
	/// </summary>
	public class GraphAPITests
	{
		/// <summary>
		/// A GraphAPI with its stream tables filled the way AnalyseStreams fills them: type 1 (audio) in the
		/// audio table, types 2 (subtitle), 3 (hide) and 4 (show) together in the subtitle table.
		/// No graph is loaded, so the selections change only the tables.
		/// </summary>
		class AnalysedGraph : GraphAPI
		{
			public AnalysedGraph(params int[] types)
			{
				AudioFStreams = new FilterStreams();
				SubtitleFStreams = new FilterStreams();
				for (int i = 0; i < types.Length; i++)
				{
					FilterStreamInfos stream = new FilterStreamInfos { Id = i, Type = types[i], Name = "stream " + i, Filter = "splitter" };
					(types[i] == 1 ? AudioFStreams : SubtitleFStreams).AddStreamInfos(stream);
				}
			}
		}

		[Fact]
		public void AnalyseStreams_WithoutGraphFailsWithEmptyTables()
		{
			GraphAPI graphAPI = new GraphAPI();
			Assert.False(graphAPI.AnalyseStreams());
			Assert.Equal(0, graphAPI.AudioStreams);
			Assert.Equal(0, graphAPI.SubtitleStreams);
			Assert.Null(graphAPI.getFilterByName("splitter"));
		}

		[Fact]
		public void CurrentAudioStream_MarksOneAudioStream_OutOfRangeUnmarksAll()
		{
			AnalysedGraph graphAPI = new AnalysedGraph(1, 2, 1, 1);
			Assert.Equal(3, graphAPI.AudioStreams);
			graphAPI.CurrentAudioStream = 2;
			Assert.Equal(2, graphAPI.CurrentAudioStream);
			Assert.Equal("stream 3", graphAPI.AudioLanguage(2));
			graphAPI.CurrentAudioStream = 3;
			Assert.Equal(0, graphAPI.CurrentAudioStream);
		}

		[Fact]
		public void CurrentSubtitleStream_CountsOnlySubtitleEntries_OutOfRangeDisablesCurrent()
		{
			AnalysedGraph graphAPI = new AnalysedGraph(3, 2, 4, 2);
			Assert.Equal(2, graphAPI.SubtitleStreams);
			graphAPI.CurrentSubtitleStream = 1;
			Assert.Equal(1, graphAPI.CurrentSubtitleStream);
			Assert.Equal("stream 3", graphAPI.SubtitleLanguage(1));
			graphAPI.CurrentSubtitleStream = 2;
			Assert.Equal(0, graphAPI.CurrentSubtitleStream);
		}

		[Fact]
		public void EnableSubtitle_FollowsFirstHideEntry_OnlyWithASubtitleStream()
		{
			AnalysedGraph graphAPI = new AnalysedGraph(2, 3);
			Assert.True(graphAPI.EnableSubtitle);
			graphAPI.EnableSubtitle = false;
			Assert.False(graphAPI.EnableSubtitle);
			graphAPI.EnableSubtitle = true;
			Assert.True(graphAPI.EnableSubtitle);

			AnalysedGraph hideOnly = new AnalysedGraph(3);
			hideOnly.EnableSubtitle = false;
			Assert.True(hideOnly.EnableSubtitle);
		}

		[Fact]
		public void getLanguage_IsEmptyWhenTheLocaleHasNoData()
		{
			// The win32 stand-in has no locale data: nothing is written, so no NUL ends the name.
			Assert.Equal("", new GraphAPI().getLanguage(0x409));
		}
	}
}
