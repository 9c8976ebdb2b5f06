<ParserSchema>
  <structdef type="FrameDumpSettingsManager">
    <array name="Cutscenes"><struct type="FrameDumpCutsceneSettings" /></array>
  </structdef>
  <structdef type="FrameDumpCutsceneSettings">
    <string name="CutsceneName" />
    <map name="Widgets"><string /></map>
  </structdef>
</ParserSchema>
