# Infield bone transforms in bone order: root, PAD, SHED, SKIPMARKER
translation 0 0 0
translation 0 0.011 0
translation 1.05 0.15 0.44
translation 0 0 0
